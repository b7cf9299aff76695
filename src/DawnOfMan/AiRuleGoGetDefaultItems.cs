/*
 * Gives an adult with no tool of a given role a free tool for that role. Ids divisible by 3 (0, 3,
 * 6...) look for fishing and then hunting tools; all other ids look for hunting and then
 * butchering. The walk ends in onTarget, which loads the reached tool into a tool slot.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetDefaultItems : AiRule
	{
		public AiRuleGoGetDefaultItems()
		{
		}

		public override bool run(Being being)
		{
			if (being.getAge() >= Age.Adult)
			{
				// Splits the work by id, so about a third of adults become fishers.
				if (being.getId() % 3 == 0)
				{
					if (checkTool(being, ResourceAttribute.Fishing))
					{
						return true;
					}
					else if (checkTool(being, ResourceAttribute.Hunting))
					{
						return true;
					}
				}
				else
				{
					if (checkTool(being, ResourceAttribute.Hunting))
					{
						return true;
					}
					else if (checkTool(being, ResourceAttribute.Butchering))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool checkTool(Being being, ResourceAttribute attribute)
		{
			// The search runs only when the tool is missing and a tool slot has room.
			if (!being.hasTool(attribute, false))
			{
				if (being.anySpaceLeft(SlotType.Tool))
				{
					Resource tool = EntityManager.CurrentInstance.findBestFreeResourceWithAttribute(being, attribute);
					if (tool != null)
					{
						Human human = (Human) being;
						human.dropHeavyItemsAndTransport();
						human.goTo(tool, this);
						return true;
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being)
		{
			Resource resource = (Resource) being.getTargetEntity();
			if (resource != null)
			{
				being.loadResourceFromStructureOrGround(resource, SlotType.Tool);
				being.setIdle(AnimationType.Loading);
			}
			else
			{
				being.setIdle();
			}
		}
	}
}
