/*
 * Linear searches that pick one entity from a list: either the nearest one that passes a
 * predicate, or the one a scoring predicate gives the lowest score. Each search has a short public
 * form that starts from no result and float.MaxValue. It also has a long form that takes the
 * running best and its value by ref and returns the updated best, so several lists can be searched
 * in turn and the overall winner kept. The reachable variants also ask the being whether it can
 * reach a candidate. The Typed variants take a list already of type T instead of casting from
 * Entity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {
    public static class EntitySearch {
        public static T findNearestPredicate<T>(List<Entity> entities, Vector3 position, EntityPredicate<T> predicate, object parameter = null) where T : PhysicalEntity {
            T nearestEntity = null;
            float minDistance = float.MaxValue;
            // The cast back to T holds because the long form only stores elements of type T, or
            // returns the null it was given.
            return (T)findNearestPredicate<T>(entities, position, predicate, parameter, nearestEntity, ref minDistance);
        }

        /// <summary>
        /// Chaining example: suppose a first list leaves its nearest entity at squared distance 9
        /// and minDistance is passed on. An entity at 4 in the second list then replaces it, while
        /// one at 16 does not. A null list returns the given best unchanged.
        /// </summary>
        public static PhysicalEntity findNearestPredicate<T>(List<Entity> entities, Vector3 position, EntityPredicate<T> predicate, object parameter, PhysicalEntity nearestEntity, ref float minDistance) where T : PhysicalEntity {
            if (entities != null) {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i) {
                    // Entries that are not a T become null through the as cast and are skipped, so
                    // mixed lists are allowed.
                    T element = entities[i] as T;
                    if (element != null) {
                        if (predicate(element, parameter)) {
                            // Squared distance ranks candidates the same way as true distance
                            // without needing a square root. minDistance is therefore squared too,
                            // so a distance of 3 is stored as 9.
                            float distance = (element.getPosition() - position).sqrMagnitude;
                            // The strict comparison keeps the earlier entry when two distances
                            // tie.
                            if (distance < minDistance) {
                                minDistance = distance;
                                nearestEntity = element;
                            }
                        }
                    }
                }
            }
            return nearestEntity;
        }

        public static T findNearestReachablePredicate<T>(List<Entity> entities, Being being, Vector3 position, EntityPredicate<T> predicate, object parameter = null) where T : PhysicalEntity {
            T nearestEntity = null;
            float minDistance = float.MaxValue;
            return (T)findNearestReachablePredicate<T>(entities, being, position, predicate, parameter, nearestEntity, ref minDistance);
        }

        public static PhysicalEntity findNearestReachablePredicate<T>(List<Entity> entities, Being being, Vector3 position, EntityPredicate<T> predicate, object parameter, PhysicalEntity nearestEntity, ref float minDistance) where T : PhysicalEntity {
            if (entities != null) {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i) {
                    T element = entities[i] as T;
                    if (element != null) {
                        if (predicate(element, parameter)) {
                            float distance = (element.getPosition() - position).sqrMagnitude;
                            if (distance < minDistance) {
                                // Reachability is tested only after the distance test passes, so
                                // farther entities never cost a reachability query. A closer but
                                // unreachable entity leaves both the current best and minDistance
                                // in place.
                                if (being.reachable(element)) {
                                    minDistance = distance;
                                    nearestEntity = element;
                                }
                            }
                        }
                    }
                }
            }
            return nearestEntity;
        }

        public static T findBestPredicate<T>(List<Entity> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter) where T : PhysicalEntity{
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestPredicate<T>(entities, position, predicate, parameter, bestEntity, ref minScore);
        }

        /// <summary>
        /// Lower scores win. The predicate decides whether an entity qualifies and, through ref
        /// score, how good it is relative to the given position.
        /// </summary>
        public static PhysicalEntity findBestPredicate<T>(List<Entity> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter, PhysicalEntity bestEntity, ref float minScore) where T : PhysicalEntity{
            if (entities != null) {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i) {
                    // Unlike the nearest searches, this is a direct cast, so every non-null entry
                    // must be a T or the cast throws InvalidCastException.
                    T element = (T)entities[i];
                    float score = 0.0f;
                    if (predicate(element, position, parameter, ref score)) {
                        if (score < minScore) {
                            minScore = score;
                            bestEntity = element;
                        }
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestPredicateTyped<T>(List<T> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter) where T : PhysicalEntity {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestPredicateTyped<T>(entities, position, predicate, parameter, bestEntity, ref minScore);

        }

        /// <summary>
        /// Score starts at float.MaxValue here, so a predicate that accepts an entity without
        /// writing a score cannot beat any best, not even the starting float.MaxValue.
        /// </summary>
        public static PhysicalEntity findBestPredicateTyped<T>(List<T> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter, PhysicalEntity bestEntity, ref float minScore) where T : PhysicalEntity {
            if (entities != null) {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i) {
                    T element = entities[i];
                    float score = float.MaxValue;
                    if (predicate(element, position, parameter, ref score)) {
                        if (score < minScore) {
                            minScore = score;
                            bestEntity = element;
                        }
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestReachablePredicate<T>(List<Entity> entities, Being being, EntityScorePredicate<T> predicate, object parameter) where T : PhysicalEntity{
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestReachablePredicate<T>(entities, being, predicate, parameter, bestEntity, ref minScore);
        }

        public static PhysicalEntity findBestReachablePredicate<T>(List<Entity> entities, Being being, EntityScorePredicate<T> predicate, object parameter, PhysicalEntity bestEntity, ref float minScore) where T : PhysicalEntity{
            if (entities != null) {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i) {
                    T element = (T)entities[i];
                    float score = 0.0f;
                    // Scores are computed from the being's own position, which is why this form
                    // takes no position parameter.
                    if (predicate(element, being.getPosition(), parameter, ref score)) {
                        if (score < minScore) {
                            // As in the reachable nearest search, reachability is checked only for
                            // a score that would improve the current best.
                            if (being.reachable(element)) {
                                minScore = score;
                                bestEntity = element;
                            }
                        }
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestReachablePredicateTyped<T>(List<T> entities, Being being, EntityScorePredicate<T> predicate, object parameter) where T : PhysicalEntity {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestReachablePredicateTyped<T>(entities, being, predicate, parameter, bestEntity, ref minScore);
        }

        /// <summary>
        /// Same as findBestReachablePredicate, but for a list already typed as T, so no cast is
        /// needed; scores start at float.MaxValue, as in findBestPredicateTyped.
        /// </summary>
        public static PhysicalEntity findBestReachablePredicateTyped<T>(List<T> entities, Being being, EntityScorePredicate<T> predicate, object parameter, PhysicalEntity bestEntity, ref float minScore) where T : PhysicalEntity
        {
            if (entities != null)
            {
                int numEntities = entities.Count;
                for (int i = 0; i < numEntities; ++i)
                {
                    T element = entities[i];
                    float score = float.MaxValue;
                    if (predicate(element, being.getPosition(), parameter, ref score))
                    {
                        if (score < minScore)
                        {
                            if (being.reachable(element))
                            {
                                minScore = score;
                                bestEntity = element;
                            }
                        }
                    }
                }
            }
            return bestEntity;
        }
    }
}
