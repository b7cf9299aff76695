/*
 * A task that sends a worker to shear a specific animal and follows the animal as it moves.
 * Shearing starts only while the animal exists, is alive and is active. The task is done once the
 * animal is gone or no longer production ready, and it uses the Butchering attribute with the Hunt
 * priority group.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskShear : TaskEntity
{
    public TaskShear() {}

    public override BeingState createState()
    {
        Animal animal = getAnimal();
        if (animal != null && animal.isAlive() && animal.isActive()) {
            // If those checks fail, the worker idles instead of shearing.
            return BeingStateShearing.create(animal);
        }
        else {
            return BeingStateIdle.create();
        }
    }

    public override bool update(float realTime, float gameTime)
    {
        base.update(realTime, gameTime);
        Animal animal = getAnimal();
        if (animal != null && animal.isActive() && animal.isAlive()) {
            // The stored position and marker follow the animal. A false return reports that the
            // animal is missing, inactive or dead.
            mTaskSaveState.Position = animal.getPosition();
            mObject.transform.position = animal.getSignPosition();
            return true;
        }
        else {
            return false;
        }
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Shear);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Shear);
    }

    public override bool isDone()
    {
        Animal animal = getAnimal();
        return animal == null || !animal.isProductionReady();
    }

    public override ResourceAttribute getAttribute()
    {
        return ResourceAttribute.Butchering;
    }

    private Animal getAnimal()
    {
        return (Animal)mEntitySaveState.Entity.Value;
    }

    public override RequiredEmptySlots getRequiredEmptySlots()
    {
        return RequiredEmptySlots.All;
    }

    public override TaskPriorityGroup getPriorityGroup()
    {
        return TaskPriorityGroup.Hunt;
    }
}
}
