/*
 * A task that brings materials to a damaged structure and repairs it. It asks for the structure's
 * pending repair materials and ends once the structure no longer needs repair. Several workers may
 * join, and both delivery and work distances use the structure's largest half size.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskRepair : TaskEntity
{
    public TaskRepair() {}

    public override BeingState createState()
    {
        return BeingStateRepairing.create(getStructure());
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Repair);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Repair);
    }

    public override EntityAmounts getRequiredMaterials()
    {
        // Reads the structure's current pending materials on every call rather than keeping a
        // stored list.
        return getStructure().getPendingRepairMaterials();
    }

    public override bool isDone()
    {
        // Like the other entity tasks, a missing structure counts as done.
        Structure structure = getStructure();
        if (structure != null) {
            return !structure.needsRepair();
        }
        return true;
    }

    public override MaterialPurpose getMaterialPurpose()
    {
        return MaterialPurpose.Repair;
    }

    private Structure getStructure()
    {
        return (Structure)mEntitySaveState.Entity.Value;
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.Repair;
    }

    public override float getDeliverResourceTargetDistance()
    {
        return getStructure().getMaxHalfSize();
    }

    public override float getTargetDistance(Human human)
    {
        return getStructure().getMaxHalfSize();
    }

    public override bool isJoinable()
    {
        return true;
    }

    public override bool canDoHungry()
    {
        return false;
    }
}
}
