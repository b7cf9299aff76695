/*
 * A task for tearing down a structure through the recycling state. Recycling may start, and the
 * task may finalize, only while the structure has no craft recipes and holds no locked entities.
 * Starting the task cancels the structure's pending crafting. Walls take one performer and other
 * structures take two.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskRecycle : TaskEntity
{
    public TaskRecycle() {}

    public override void init()
    {
        base.init();
        Structure structure = getStructure();
        // Puts the task marker at the structure's sign position.
        mObject.transform.position = structure.getSignPosition();
    }

    public override BeingState createState()
    {
        Structure structure = getStructure();
        // Uses the same test as canFinalize; when the test fails, the worker idles instead of
        // recycling.
        if (structure != null && structure.getCraftRecipeCount() == 0 && !structure.containsAnyLockedEntities()) {
            // false selects plain recycling; TaskUpgrade passes true to the same state.
            return BeingStateRecycling.create(structure, false);
        }
        else {
            return BeingStateIdle.create();
        }
    }

    public override void initState(int id, PhysicalEntity entity)
    {
        // Base setup runs first, and only then is pending crafting on the target cancelled.
        base.initState(id, entity);
        Structure structure = getStructure();
        if (structure != null) {
            structure.cancelPendingCrafting();
        }
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Recycle);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Recycle);
    }

    public override bool isDone()
    {
        return getStructure().isRecycled();
    }

    private Structure getStructure()
    {
        return (Structure)mEntitySaveState.Entity.Value;
    }

    public override float getTargetDistance(Human human)
    {
        // The target distance is the structure's largest half size, so larger structures are
        // worked from farther away.
        return getStructure().getMaxHalfSize();
    }

    public override int getMaxPerformers()
    {
        Structure structure = getStructure();
        if (structure != null && structure.hasAnyFlag(EntityFlags.Wall)) {
            return 1;
        }
        return 2;
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.Recycle;
    }

    public override bool canDoHungry()
    {
        return false;
    }

    public override bool canFinalize(Human human)
    {
        Structure structure = getStructure();
        if (structure != null) {
            return structure.getCraftRecipeCount() == 0 && !structure.containsAnyLockedEntities();
        }
        else {
            return false;
        }
    }
}
}
