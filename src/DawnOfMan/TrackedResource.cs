/*
 * Charts the entity count of one resource type given by id. Its name and icon come from that
 * resource type, and the icon is flagged for colour display.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TrackedResource: TrackedVariable
{
    private EntityTypeRef<ResourceType> mResourceType;

    public TrackedResource(string resourceId)
    {
        mResourceType = new EntityTypeRef<ResourceType>(resourceId);
    }

    public override string getName()
    {
        return mResourceType.Value.getName();
    }

    public override Texture2D getIcon()
    {
        return mResourceType.Value.getIcon();
    }

    public override int getValue()
    {
        return EntityManager.CurrentInstance.getEntityCount(mResourceType.Value);
    }

    public override bool isColorIcon()
    {
        return true;
    }
}
}
