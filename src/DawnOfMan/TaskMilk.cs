/*
 * A task that sends a worker to milk a specific animal, keeping the task position and marker on
 * the animal as it moves. Milking starts only while the animal exists, is active and is alive. The
 * task counts as done once the animal is gone or no longer production ready.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskMilk : TaskEntity
{
    public TaskMilk() {}

    public override BeingState createState()
    {
        Animal animal = getAnimal();
        if (animal != null && animal.isActive() && animal.isAlive()) {
            // If those checks fail, the worker goes idle instead of starting to milk.
            return BeingStateMilking.create(animal);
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
            // Following the animal on each update keeps the stored position current. A false
            // return reports that the animal is missing, inactive or dead.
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
        return GlobalResources.getTaskMarker(TaskMarker.Milk);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Milk);
    }

    public override bool isDone()
    {
        Animal animal = getAnimal();
        return animal == null || !animal.isProductionReady();
    }

    private Animal getAnimal()
    {
        // A null entity value gives null, while any other non-Animal entity makes the cast throw.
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
