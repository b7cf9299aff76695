/*
 * Moves raiders toward the nearest rest place, storage, gate or watchtower. Within 100 units it
 * reports danger to the AttackManager. Beyond 30 units, a raider more than 10 from the leader runs
 * back to the leader; any other raider advances toward the structure. Within 30 units the rule
 * returns false.
 */
using MeldeMex;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleRaiderApproachSettlement : AiRule
    {
        const float SettlementAproachDistance = 30;
        const float SettlementWarnDistance = 100;
        const float LeaderFollowDistance = 10;

        public AiRuleRaiderApproachSettlement()
        {
        }

        public override bool run(Being being)
        {
            Raider raider = (Raider)being;

            Structure nearestStructure = EntityManager.CurrentInstance.findNearestRegularStructure(raider,
               EntityFlags.Restplace | EntityFlags.Storage | EntityFlags.Gate | EntityFlags.Watchtower);

            if (nearestStructure != null)
            {
                EntityManager entityManager = EntityManager.CurrentInstance;
                Vector3 vector = nearestStructure.getPosition() - raider.getPosition();
                float distance = vector.magnitude;

                if (distance < SettlementWarnDistance)
                {
                    AttackManager.CurrentInstance.onDanger(raider);
                }

                if (distance > SettlementAproachDistance)
                {
                    // The first Raider in the entity list acts as the group's leader.
                    Raider leader = entityManager.getFirstEntity<Raider>();
                    if (leader != raider && leader.isAlive() && leader.distance(raider) > LeaderFollowDistance)
                    {
                        raider.actionTo(leader, 5, float.MaxValue, this, MoveFlags.Sprint);
                        return true;
                    }
                    else
                    {
                        Vector3 direction = vector.normalized;
                        // Advances half the remaining distance, but at least 25. For example, 80
                        // away gives 40, and 40 away gives max(25, 20) = 25. The point gets a
                        // random offset of radius 5 before snapping to a dry node, and another of
                        // radius 1 after.
                        float advanceDistance = Mathf.Max(25, distance * 0.5f);
                        Vector3 destination = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(raider.getPosition() + direction * advanceDistance + RandomGenerator.Instance.rangeFlatVector(5)).getPosition();
                        destination += RandomGenerator.Instance.rangeFlatVector(1);

                        raider.goTo(destination, 5, this);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
