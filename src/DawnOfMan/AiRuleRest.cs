/*
 * Sends a human that needs rest, and had no direct task recently, to the nearest rest place
 * available for its human type. onTarget starts resting only if that place is still operational
 * and can take the human; otherwise the human idles.
 */
namespace DawnOfMan
{
	public class AiRuleRest : AiRule
	{
		public AiRuleRest()
		{
		}

		public override bool run(Being being)
		{
			Human human = (Human)being;
			if (!human.hadDirectTaskRecently())
			{
				if (human.hasToRest())
				{
					Structure restPlace = EntityManager.CurrentInstance.findNearestAvailableRestplace(human, human.getHumanType());

					if (restPlace != null)
					{
						human.dropHeavyItemsAndTransport();
						human.setAutoResourceProp();
						human.goTo(restPlace, this);
						return true;
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being)
		{
			Human human = (Human)being;
			Structure restPlace = (Structure)being.getTargetEntity();
			// The place may have filled up or stopped operating during the walk, so both are
			// checked again on arrival.
			if (restPlace != null && restPlace.isOperational() && restPlace.canStoreEntity(being.getPhysicalEntityType()))
			{
				human.setState(BeingStateResting.create(restPlace));
			}
			else
			{
				human.setIdle();
			}
		}

		public override bool areTasksAllowed()
		{
			return false;
		}
	}
}
