/*
 * Counts entities of type T that carry the given EntityFlags. Its name and icon are supplied by
 * the creator, so one class serves several charted categories.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TrackedFlagged<T>: TrackedVariable where T: Entity
{
    private string mName;
    private Texture2D mIcon;
    private EntityFlags mEntityFlags;
    
    public TrackedFlagged(EntityFlags entityFlags, string name, Texture2D icon)
    {
        mEntityFlags = entityFlags;
        mName = name;
        mIcon = icon;
    }
    
    public override string getName()
    {
        return mName;
    }
    
    public override Texture2D getIcon()
    {
        return mIcon;
    }

    public override int getValue()
    {
        return EntityManager.CurrentInstance.countEntitiesWithFlags<T>(mEntityFlags);
    }
}
}
