/*
 * Base for charted statistics: a name, an icon, a current integer value, and whether the icon is
 * shown in colour, which is off by default.
 */
using UnityEngine;

namespace DawnOfMan
{
public abstract class TrackedVariable
{
    public abstract string getName();

    public abstract Texture2D getIcon();
        
    public abstract int getValue();

    public virtual bool isColorIcon()
    {
        return false;
    }
}
}
