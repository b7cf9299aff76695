/*
 * A task in which a worker plants a specific plant entity; it is done once the plant reports being
 * planted. Cancelling the task removes the plant only when the plant is in Collection production
 * mode.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
public class TaskPlant : TaskEntity
{
    public TaskPlant() {}

    public override BeingState createState()
    {
        return BeingStatePlanting.create(getPlant());
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Plant);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Plant);
    }

    public override bool isDone()
    {
        return getPlant().isPlanted();
    }

    public Plant getPlant()
    {
        return (Plant)mEntitySaveState.Entity.Value;
    }

    public override void onCancel()
    {
        Plant plant = getPlant();
        if (plant != null) {
            // Plants in any other production mode stay in place after the task is cancelled.
            if (plant.getProductionMode() == ProductionMode.Collection) {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(plant);
            }
        }
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.Plant;
    }

    public override RequiredEmptySlots getRequiredEmptySlots()
    {
        return RequiredEmptySlots.All;
    }
}
}
