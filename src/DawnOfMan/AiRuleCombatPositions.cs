/*
 * While the settlement has any alert level, sends each active human to a defensive spot. Young
 * humans run to the nearest available shelter. Holders of hunting tools go to a watchtower within
 * 100, and everyone else goes to the nearest combat position. onTarget turns arrival at a suitable
 * structure into sheltering, and areTasksAllowed returns false.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleCombatPositions : AiRule
    {
        public AiRuleCombatPositions()
        {
        }

        public override bool run(Being being)
        {
            AlertLevel alertLevel = SettlementManager.CurrentInstance.getAlertLevel();
            if (alertLevel != AlertLevel.NoAlert)
            {
                if (being.isActive())
                {
                    Human human = (Human)being;

                    // Only age exactly Young goes to a shelter; every other age goes to a
                    // watchtower or a gate.
                    if (being.getAge() == Age.Young)
                    {
                        return sendToShelter(human);
                    }
                    else
                    {
                        // Holders of hunting tools try a watchtower first and fall back to a gate
                        // when none qualifies.
                        if (being.hasTool(ResourceAttribute.Hunting, false))
                        {
                            if(sendToWatchtower(human))
                            {
                                return true;
                            }
                        }

                        return sendToGate(human);
                    }
                }
            }

            return false;
        }

        private bool sendToShelter(Human human)
        {
            // The shelter search uses the human's being type.
            Structure structure = EntityManager.CurrentInstance.findNearestAvailableShelter(human, human.getBeingType());
            if (structure != null)
            {
                human.dropHeavyItemsAndTransport();
                // Carried items are dropped before moving, and the active prop is set after the
                // move is issued.
                human.actionTo(structure, structure.getTargetDistance(), 200, this, MoveFlags.Sprint);
                human.setActiveProp();

                return true;
            }

            return false;
        }

        private bool sendToWatchtower(Human human)
        {
            Structure watchtower = EntityManager.CurrentInstance.findBestAvailableWatchtower(human.getPosition(), human.getBeingType());
            // A watchtower 100 or more away is skipped, so the human goes to a gate instead.
            if (watchtower != null && watchtower.distance(human) < 100)
            {
                human.dropHeavyItemsAndTransport();
                human.actionTo(watchtower, watchtower.getTargetDistance(), float.MaxValue, this, MoveFlags.Sprint);
                return true;
            }

            return false;
        }

        private bool sendToGate(Human human)
        {
            Vector3? nullablePosition = SettlementManager.CurrentInstance.findNearestCombatPosition(human.getPosition());
            if (nullablePosition != null)
            {
                Vector3 position = nullablePosition.Value;
                // A human already within 4 of the combat position is not moved, and the rule
                // returns false. Otherwise a random offset of radius 2 spreads defenders around
                // the point.
                if( Vector3.Distance(position, human.getPosition()) > 4)
                {
                    human.dropHeavyItemsAndTransport();
                    position += RandomGenerator.Instance.rangeFlatVector(2);
                    human.actionTo(position, 3, 200, this, MoveFlags.Sprint);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for Adult age or older, or for any being that holds a hunting or fighting tool.
        /// </summary>
        private bool canFight(Being being)
        {
            return being.getAge() >= Age.Adult || being.hasTool(ResourceAttribute.Hunting, false) || (being.hasTool(ResourceAttribute.Fighting, false));
        }

        override public void onTarget(Being being)
        {
            Structure structure = (Structure)being.getTargetEntity();

            // Shelters only if the target structure is operational and can store this being's
            // type. The task is cleared before the sheltering state is entered.
            if (structure != null && structure.isOperational() && structure.canStoreEntity(being.getPhysicalEntityType()))
            {
                Human human = (Human)being;
                human.clearTask();
                human.setState(BeingStateSheltering.create(structure));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
