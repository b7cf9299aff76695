/*
 * Charts the resident count from the entity manager, using a localized name and the humans icon.
 */
using UnityEngine;

namespace DawnOfMan
{
public class TrackedPopulation: TrackedVariable
{
    public override string getName()
    {
        return MeldeMex.StringList.get("tracked_variable_population");
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getIcon(Icon.Humans);
    }

    public override int getValue()
    {
        return EntityManager.CurrentInstance.getResidentCount();
    }
}
}
