/*
 * Sends a trader that reports it is done to its leave position, stopping within 5 units, and makes
 * it leave on arrival.
 */
namespace DawnOfMan {

	public class AiRuleLeave : AiRule {

		public AiRuleLeave() {
		}

		public override bool run(Being being) {
			Trader trader = (Trader)being;
			if (trader.isDone()) {
				being.goTo(trader.getLeavePosition(), 5, this);
				return true;
			}
			return false;
		}

		public override void onTarget(Being being) {
			((Trader)being).leave();
		}

	}

}
