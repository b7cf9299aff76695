/*
 * A task to slaughter a specific animal, tracking it until it dies. Unlike milking and shearing,
 * the slaughter state is created without checking the animal, and a living but inactive animal is
 * still followed. The task ends when the animal is missing or dead, and it may finish by
 * transport.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TaskSlaughter : TaskEntity
{
    public TaskSlaughter() {}

    public override BeingState createState()
    {
        return BeingStateSlaughtering.create(getAnimal());
    }

    public override bool update(float realTime, float gameTime)
    {
        base.update(realTime, gameTime);
        Animal animal = getAnimal();
        if (animal != null && animal.isAlive()) {
            mTaskSaveState.Position = animal.getPosition();
            // The stored position follows any living animal, but the marker moves only while the
            // animal is active.
            if (animal.isActive()) {
                mObject.transform.position = animal.getSignPosition();
            }
            return true;
        }
        // Returns false once the animal is gone or dead.
        return false;
    }

    public override ResourceAttribute getAttribute()
    {
        return ResourceAttribute.Butchering;
    }

    public override Texture2D getMarker()
    {
        return GlobalResources.getTaskMarker(TaskMarker.Slaughter);
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getTaskIcon(TaskMarker.Slaughter);
    }

    public override bool isDone()
    {
        Animal animal = getAnimal();
        return animal == null || animal.isDead();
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

    public override bool canFinalizeWithTransport()
    {
        return true;
    }
}
}
