/*
 * Picks a random walk destination for an animal that canPerform allows: one standing in water, or
 * one whose wander time is below zero and that has no reference and no transport. run tries radii
 * of 20, 40 and 100 in turn. tryWander chooses a point, snaps it to a dry navigation node, and
 * rejects nodes in water, steep nodes and nodes near a static danger. It then starts the walk and
 * resets the wander time.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleAnimalWander : AiRule
    {
        /// <summary>
        /// Serves both as the second wander radius and as the danger clearance. A static danger
        /// within 40 of the destination rejects it; the check compares against the squared value
        /// 1600.
        /// </summary>
        const float MaxDangerDistance = 40;
        const float SqrMaxDangerDistance = MaxDangerDistance * MaxDangerDistance;

        const float WanderDistance = 20;

        public AiRuleAnimalWander()
        {
        }

        public override bool run(Being being)
        {
            Animal animal = (Animal)being;

            if (canPerform(animal))
            {
                // Each try draws fresh random points, so a failed small radius can still succeed
                // at a larger one.
                if (tryWander(animal, WanderDistance))
                {
                    return true;
                }

                if (tryWander(animal, MaxDangerDistance))
                {
                    return true;
                }

                if (tryWander(animal, 100))
                {
                    return true;
                }
            }

            return false;
        }

        private bool tryWander(Animal animal, float radius)
        {
            Vector3? nullablePosition = null;
            RandomGenerator randomGenerator = RandomGenerator.Instance;
            EntityManager manager = EntityManager.CurrentInstance;

            // On a coin flip, domestic animals aim within the radius of the nearest regular
            // structure. Otherwise they aim within 5 of the nearest active animal of their own
            // type, whatever the radius.
            if (animal.hasAnyFlag(EntityFlags.Domestic))
            {
                if (RandomGenerator.Instance.randomBool())
                {
                    Structure nearestStructure = manager.findNearestRegularStructure(animal);
                    if (nearestStructure != null)
                    {
                        nullablePosition = nearestStructure.getPosition() + randomGenerator.rangeFlatVector(radius);
                    }
                }
                else
                {
                    Animal nearestAnimal = manager.findNearestActive<Animal>(animal.getPosition(), (PhysicalEntityType)animal.getAnimalType());
                    if (nearestAnimal != null)
                    {
                        nullablePosition = nearestAnimal.getPosition() + randomGenerator.rangeFlatVector(5);
                    }
                }
            }
            else
            {
                nullablePosition = animal.getPosition() + randomGenerator.rangeFlatVector(radius);
            }

            if (nullablePosition != null)
            {
                // The result is still checked for null, for water, and for a slope below 0.25
                // before use.
                NavigationNode node = manager.getNavigationGraph().findNearestDryNode(nullablePosition.Value);
                if (node != null && !node.isInWater() && node.calculateSlope() < 0.25f)
                {
                    Vector3 destination = node.getPosition();
                    PhysicalEntity danger = manager.findNearestStaticDanger(destination, animal.getAnimalType());

                    if (danger == null || (danger.getPosition() - destination).sqrMagnitude > SqrMaxDangerDistance)
                    {
                        // Adds a random flat offset of radius 1 to the node position.
                        animal.goTo(destination + randomGenerator.rangeFlatVector(1), 2, this);
                        // Only a successful try resets the wander time; failed tries leave it
                        // unchanged.
                        animal.resetWanderTime();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects animals with a Human attached and animals of the settlement's controllable type.
        /// Past that, an animal in water always passes. Any other animal needs a negative wander
        /// time, no reference and no attached Transport.
        /// </summary>
        private bool canPerform(Animal animal)
        {
            if (animal.getAttached<Human>() != null)
            {
                return false;
            }

            if (SettlementManager.CurrentInstance.getControllableAnimal() == animal.getAnimalType())
            {
                return false;
            }

            if (animal.getNearestActiveNode().isInWater())
            {
                return true;
            }

            if (animal.getWanderTime() < 0 || animal.getNearestActiveNode().isInWater())
            {
                if (animal.getReference() == null && animal.getAttached<Transport>() == null)
                {
                    return true;
                }
            }


            return false;
        }

        public override string getDescription()
        {
            return StringList.get("description_wandering");
        }
    }
}
