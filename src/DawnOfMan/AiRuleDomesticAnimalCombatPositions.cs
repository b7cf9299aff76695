/*
 * During any alert, sends active adult animals flagged Defender to a spot 4.5 units out from the
 * nearest gate, on the side away from the settlement. A random offset of radius 2 spreads them,
 * and onTarget is not overridden here.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleDomesticAnimalCombatPositions : AiRule
    {
        public AiRuleDomesticAnimalCombatPositions()
        {
        }

        /// <summary>
        /// While any alert level is active, active defenders of Adult age or older move to the
        /// outside of the nearest gate.
        /// </summary>
        public override bool run(Being being)
        {
            AlertLevel alertLevel = SettlementManager.CurrentInstance.getAlertLevel();
            if (alertLevel != AlertLevel.NoAlert)
            {
                if (being.isActive() && being.hasAnyFlag(EntityFlags.Defender) && being.getAge() >= Age.Adult)
                {
                    return sendToGate(being);
                }
            }

            return false;
        }

        private bool sendToGate(Being being)
        {
            Structure gate = EntityManager.CurrentInstance.findNearestGate(being.getPosition());
            if (gate != null)
            {
                Vector3 settlementPosition = SettlementManager.CurrentInstance.getSettlementPositon();
                Vector3 settlementDistance = settlementPosition - gate.getPosition();
                // The sign of the dot product tells which side of the gate the settlement lies on,
                // and negating it picks the other side. For example, if the gate faces the
                // settlement, external is -1 and the spot is 4.5 behind the gate's facing. Since
                // Mathf.Sign(0) is 1, a perpendicular settlement also gives -1.
                float external = -Mathf.Sign(Vector3.Dot(gate.getDirection(), settlementDistance));
                Vector3 destination = gate.getPosition() + external * gate.getDirection() * 4.5f;
                // Animals already within 4 of the spot stay where they are, and the rule returns
                // false.
                if ((destination - being.getPosition()).magnitude > 4)
                {
                    destination += RandomGenerator.Instance.rangeFlatVector(2);
                    being.actionTo(destination, 3, 200, this, MoveFlags.Sprint);
                    return true;
                }
            }
            return false;
        }
    }
}
