/*
 * Makes an adult being that pulls a transport bring it back when it is more than 100 units from
 * the nearest storage structure. The being walks to the navigation node in front of that store,
 * and onTarget simply idles on arrival. areTasksAllowed returns false for this rule.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleBringTransportToTown : AiRule
    {
        const float MaxDistance = 100;
        /// <summary>
        /// The squared form of MaxDistance (10000), compared against squared distances so that no
        /// square root is needed.
        /// </summary>
        public const float SqrMaxDistance = MaxDistance * MaxDistance;

        public AiRuleBringTransportToTown()
        {
        }

        public override bool run(Being being)
        {
            if (being.getAge() >= Age.Adult)
            {
                Transport transport = being.getAttached<Transport>();
                // Transports flagged VeryHeavy are left out of this rule.
                if (transport != null && !transport.hasAnyFlag(EntityFlags.VeryHeavy))
                {
                    Vector3 position = transport.getPosition();

                    // The store is searched from the being, but the distance is measured from the
                    // transport's position.
                    Structure store = EntityManager.CurrentInstance.findNearestStorageStructure(being);
                    if (store != null)
                    {
                        float distance = (store.getPosition() - position).sqrMagnitude;

                        if (distance > SqrMaxDistance)
                        {
                            // Aims one max half size out along the store's facing direction, then
                            // snaps that point to the nearest active node. For example, a half
                            // size of 6 puts the aim point 6 units in front of the store.
                            NavigationNode node = EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(store.getPosition() + store.getDirection() * store.getMaxHalfSize());
                            if (node != null)
                            {
                                being.goTo(node.getPosition(), 1, this);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            being.setIdle(AnimationType.Count);
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
