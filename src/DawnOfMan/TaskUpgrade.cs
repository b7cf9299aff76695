/*
 * A task that upgrades a structure by running the recycling state in its upgrade mode. The target
 * is read with as-casts, so a non-structure entity counts as done and cannot finalize, while
 * creating a state for it throws. Finalizing also waits until the structure has no craft recipes.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskUpgrade : TaskEntity
{
    public TaskUpgrade() {}

    public override void init()
    {
        base.init();
        mObject.transform.position = mEntitySaveState.Entity.Value.getSignPosition();
    }

    public override BeingState createState()
    {
        Structure structure = getStructure();
        if (structure != null) {
            // true selects the upgrade variant of recycling, where TaskRecycle passes false.
            return BeingStateRecycling.create(getStructure(), true);
        }
        else {
            throw new System.Exception("Invalid upgrade task: " + mEntitySaveState.Entity.Value);
        }

    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Upgrade);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Upgrade);
    }

    public override bool isDone()
    {
        Structure structure = getStructure();
        if (structure != null) {
            return structure.isRecycled();
        }
        return true;
    }

    private Structure getStructure()
    {
        return mEntitySaveState.Entity.Value as Structure;
    }

    private Resource getResource()
    {
        return mEntitySaveState.Entity.Value as Resource;
    }

    public override float getTargetDistance(Human human)
    {
        // Reads the entity directly, so this works for any entity type, not just structures.
        return mEntitySaveState.Entity.Value.getMaxHalfSize();
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.Build;
    }

    public override bool canFinalize(Human human)
    {
        Structure structure = getStructure();
        if (structure != null) {
            return structure.getCraftRecipeCount() == 0;
        }
        return false;
    }
}
}
