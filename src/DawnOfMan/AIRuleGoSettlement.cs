/*
 * Sends a being back toward the settlement, choosing the first fireplace, else the first rest
 * place, else any structure. From beyond 500 units it moves in hops of half that distance to the
 * nearest dry navigation node. Closer in, it walks to just outside the structure's footprint, and
 * onTarget notifies the human if a target entity is set.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

	public class AiRuleGoSettlement : AiRule {

		private const float ApproachDistance = 500f;

		public AiRuleGoSettlement() {
		}

		public override bool run(Being being) {
			EntityManager entityManager = EntityManager.CurrentInstance;
			Structure settlement = entityManager.getFirstEntity<Structure>(EntityFlags.Fireplace);
			if (settlement == null) {
				settlement = entityManager.getFirstEntity<Structure>(EntityFlags.Restplace);
			}
			if (settlement == null) {
				settlement = entityManager.getFirstEntity<Structure>();
			}
			if (settlement != null) {
				NavigationGraph navigationGraph = entityManager.getNavigationGraph();
				float distance = Vector3.Distance(being.getPosition(), settlement.getPosition());
				if (distance > ApproachDistance) {
					Vector3 direction = (settlement.getPosition() - being.getPosition()).normalized;
					// Example: at 800 units away the hop targets the dry node nearest a point 250
					// units along the direction, and run fires again later until within 500.
					Vector3 targetPosition = navigationGraph.findNearestDryNode(being.getPosition() + direction * ApproachDistance * 0.5f).getPosition();
					being.goTo(targetPosition, 30, this);
					return true;
				} else {
					float radius = settlement.getMaxHalfSize() + 2f;
					// The extra unit stops repeated moves at the ring's edge, e.g. half size 4
					// gives radius 6 and no move while within 7.
					if (distance > radius + 1) {
						being.goTo(settlement, radius, this);
						return true;
					}
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			if (being.getTargetEntity() != null) {
				((Human)being).onArrivedSettlement();
			}
			being.setIdle(AnimationType.Count);
		}

	}

}
