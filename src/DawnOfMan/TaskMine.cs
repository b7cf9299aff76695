/*
 * A task for mining a terrain minable resource through a MinableRef target. init records the
 * resource type and the amount present when the task first starts. isDone ends the task when a
 * single extraction lowers that amount, when the deposit is empty, or when the first performer has
 * no resource slot left.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
public class TaskMine : TaskTerrain
{
    private ResourceType mResourceType;
    private MineState mMineState = new MineState();

    public TaskMine() {}

    public override void init()
    {
        base.init();
        mResourceType = getMinable().getResourceType();
        // Places the marker two units above the stored task position.
        mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * 2.0f;
        // -1 marks an unset amount, so only the first init records it.
        if (mMineState.OriginalAmount == -1) {
            mMineState.OriginalAmount = getMinable().getAmount();
        }
    }

    public override BeingState createState()
    {
        // The target must be a MinableRef; any other TerrainRef makes the cast throw.
        return BeingStateMining.create((MinableRef)mTerrainSaveState.TerrainRef, mResourceType);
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
        // With an original amount of 5, the first extraction leaves 4, which is below 5 and ends
        // the task.
        return getMinable().getAmount() == 0 || !getFirstPerformer().anySpaceLeft(SlotType.Resource) || getMinable().getAmount() < mMineState.OriginalAmount;
    }

    private Minable getMinable()
    {
        return ((MinableRef)mTerrainSaveState.TerrainRef).getMinable();
    }

    public override string getTargetDescription()
    {
        return mResourceType.getName();
    }

    public override Texture2D getTargetIcon()
    {
        return mResourceType.getIcon();
    }

    public override float getTargetDistance(Human human)
    {
        return getMinable().getRadius();
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.CollectMaterials;
    }

    public override bool canFinalizeWithTransport()
    {
        // Only heavy resource types allow the task to finish by transport.
        return mResourceType.hasAnyFlag(EntityFlags.Heavy);
    }

    public override bool canDoHungry()
    {
        return false;
    }

    public virtual bool requiresFed()
    {
        return false;
    }

    private class MineState
    {
        public int OriginalAmount = -1;
    }
}
}
