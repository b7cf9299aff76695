/*
 * Sends a human who has to shelter to the nearest available shelter for its human type, after
 * dropping heavy items and resetting its prop. On arrival the shelter must still be operational
 * and able to store this being's type, otherwise the human goes idle. areTasksAllowed returns
 * false for this rule.
 */
namespace DawnOfMan {

	public class AiRuleShelter : AiRule {

		public AiRuleShelter() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			if (human.hasToShelter()) {
				Structure shelter = EntityManager.CurrentInstance.findNearestAvailableShelter(human, human.getHumanType());
				if (shelter != null) {
					human.dropHeavyItemsAndTransport();
					human.setActiveProp();
					human.goTo(shelter, this);
					return true;
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			Human human = (Human)being;
			Structure structure = (Structure)being.getTargetEntity();
			if (structure != null && structure.isOperational() && structure.canStoreEntity(being.getPhysicalEntityType())) {
				human.setState(BeingStateSheltering.create(structure));
			} else {
				being.setIdle(AnimationType.Count);
			}
		}

		public override bool areTasksAllowed() {
			return false;
		}

	}

}
