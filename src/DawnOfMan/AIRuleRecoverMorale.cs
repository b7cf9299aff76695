/*
 * Sends a human who needs to recover morale to a suitable structure, but only when the settlement
 * has no alert. The human drops heavy items and stops 1.5 units beyond the structure's largest
 * half size. On arrival an operational structure puts them in the morale-recovery state; otherwise
 * they go idle, and areTasksAllowed returns false for this rule.
 */
namespace DawnOfMan {

	public class AiRuleRecoverMorale : AiRule {

		public AiRuleRecoverMorale() {
		}

		public override bool run(Being being) {
			AlertLevel alertLevel = SettlementManager.CurrentInstance.getAlertLevel();
			if (alertLevel == AlertLevel.NoAlert) {
				Human human = (Human)being;
				if (human.hasToRecoverMorale()) {
					Structure structure = EntityManager.CurrentInstance.findStructureToRecoverMorale(human);
					if (structure != null) {
						human.dropHeavyItemsAndTransport();
						human.goTo(structure, structure.getMaxHalfSize() + 1.5f, this);
						return true;
					}
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			Structure structure = (Structure)being.getTargetEntity();
			if (structure != null && structure.isOperational()) {
				being.setState(BeingStateRecoveringMorale.create(structure));
			} else {
				being.setIdle(AnimationType.Count);
			}
		}

		public override bool areTasksAllowed() {
			return false;
		}

	}

}
