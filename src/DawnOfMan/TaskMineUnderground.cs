/*
 * A task for mining inside a mine structure, with that structure as the task's entity. It records
 * how many resources the mine has left the first time init runs. The task ends when that count
 * drops, when it reaches zero, when the mine has no resource space left, or when the mine is
 * missing.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
public class TaskMineUnderground : TaskEntity
{
    private MineUndergroundState mMineUndergroundState = new MineUndergroundState();

    public TaskMineUnderground()
    {
        // Hangs the recorded count off the entity save state as its derived state.
        mEntitySaveState.DerivedState = mMineUndergroundState;
    }

    public override void init()
    {
        base.init();
        // -1 means unset, so later init calls keep the first recorded value.
        if (mMineUndergroundState.OriginalResourcesLeft == -1) {
            mMineUndergroundState.OriginalResourcesLeft = getMine().getResourcesLeft();
        }
    }

    public override BeingState createState()
    {
        return BeingStateMiningUnderground.create(getMine());
    }

    public override RequiredEmptySlots getRequiredEmptySlots()
    {
        return RequiredEmptySlots.All;
    }

    public override ResourceAttribute getAttribute()
    {
        return ResourceAttribute.Mining;
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Mine);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Mine);
    }

    public override bool isDone()
    {
        Structure structure = getMine();
        if (structure != null) {
            if (structure.getResourcesLeft() == 0) {
                return true;
            }
            // With 20 recorded, 19 left already ends the task. The space check looks at the mine,
            // not at the worker as TaskMine does.
            return structure.getResourcesLeft() < mMineUndergroundState.OriginalResourcesLeft || !structure.anySpaceLeft(SlotType.Resource);
        }
        else {
            return true;
        }
    }

    public override string getTargetDescription()
    {
        return getMine().getName();
    }

    public override Texture2D getTargetIcon()
    {
        return getMine().getIcon();
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.CollectMaterials;
    }

    public override bool canDoHungry()
    {
        return false;
    }

    private Structure getMine()
    {
        return (Structure)mEntitySaveState.Entity.Value;
    }

    private class MineUndergroundState
    {
        public int OriginalResourcesLeft = -1;
    }
}
}
