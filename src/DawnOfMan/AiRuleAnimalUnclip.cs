/*
 * Separates an animal from its nearest relative when their bodies overlap. getNearestRelative
 * picks the closest of the animal's reference and that reference's other followers. run then walks
 * the animal straight away until the two half sizes no longer overlap. Only an idle relative
 * triggers the move.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleAnimalUnclip : AiRule
    {
        public AiRuleAnimalUnclip()
        {
        }

        public override bool run(Being being)
        {
            Animal animal = (Animal)being;
            if (animal.canUnclip())
            {
                Animal nearestRealtive = getNearestRelative(animal);
                if (nearestRealtive != null)
                {
                    if (nearestRealtive.isIdle())
                    {
                        Vector3 dif = nearestRealtive.getPosition() - being.getPosition();
                        float distance = dif.magnitude;
                        // The overlap threshold is the sum of both max half sizes. For example,
                        // half sizes of 1 and 1.5 give 2.5, so a relative 2 away counts as
                        // overlapping.
                        float minDistance = nearestRealtive.getMaxHalfSize() + being.getMaxHalfSize();
                        if (distance < minDistance)
                        {
                            Vector3 direction = being.getDirection();
                            // When the two are 0.1 or less apart, the offset gives no usable
                            // direction, so the animal's current facing is kept instead.
                            if (distance > 0.1f)
                            {
                                direction = -dif.normalized;
                            }
                            // Moves the overlap plus 0.5. In the example, 2.5 - 2 + 0.5 = 1 unit
                            // further away from the relative.
                            being.goTo(being.getPosition() + direction * (minDistance - distance + 0.5f), 0.2f, this);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares squared magnitudes, which rank the same as distances without a square root. An
        /// animal with no reference gets null, so it never unclips.
        /// </summary>
        private Animal getNearestRelative(Animal animal)
        {
            Vector3 position = animal.getPosition();
            float bestDistance = float.MaxValue;
            Animal result = null;

            Animal reference = animal.getReference();
            if (reference != null)
            {
                result = reference;
                // The reference is the starting candidate; a follower replaces it only if strictly
                // nearer.
                bestDistance = (reference.getPosition() - position).sqrMagnitude;
            }

            if (reference != null)
            {
                int siblings = reference.getFollowerCount();
                for (int i = 0; i < siblings; ++i)
                {
                    Animal follower = reference.getFollower(i);

                    // Skips null slots and the animal itself.
                    if (follower != null && follower != animal)
                    {
                        float distance = (follower.getPosition() - position).sqrMagnitude;
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            result = follower;
                        }
                    }
                }
            }

            return result;
        }
    }
}
