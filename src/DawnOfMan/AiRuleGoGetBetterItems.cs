/*
 * Lets an adult trade a carried tool for a better one found within 50 units. run checks tool slots
 * in order and walks to the first improvement, skipping any tool type the being already holds.
 * onTarget swaps only the first tool the target beats, putting it into the target's storage if
 * allowed, then loads the target into a free tool slot.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetBetterItems : AiRule
	{
		private const float MaxDistance = 50f;

		public AiRuleGoGetBetterItems()
		{
		}

		public override bool run(Being being)
		{
			if (being.getAge() >= Age.Adult)
			{
				for (int i = 0; i < being.getSlotCount(); ++i)
				{
					Slot slot = being.getSlot(i);
					if (slot.getSlotType() == SlotType.Tool)
					{
						// Only the first entity in an occupied tool slot is compared.
						if (slot.getAmount() > 0)
						{
							Resource tool = slot.getEntity(0) as Resource;
							if (tool != null)
							{
								Resource better = EntityManager.CurrentInstance.findBetterTool(being.getPosition(), tool.getResourceType(), MaxDistance);
								if (better != null && !being.containsAny(better.getResourceType()))
								{
									Human human = (Human) being;
									human.dropHeavyItemsAndTransport();
									being.goTo(better, this);
									return true;
								}
							}
						}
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
				for (int i = 0; i < being.getSlotCount(); ++i)
				{
					Slot slot = being.getSlot(i);
					if (slot.getSlotType() == SlotType.Tool)
					{
						if (slot.getAmount() > 0)
						{
							Resource tool = slot.getEntity(0) as Resource;
							if (tool != null)
							{
								if (resource.getResourceType().isBetterThan(tool.getResourceType()))
								{
									being.extractItem(tool);

									Structure parent = resource.getParentStructure();
									// The replaced tool goes into the structure the new tool came
									// from, if that structure accepts it. Otherwise it stays
									// wherever extractItem left it.
									if (parent != null && parent.canStoreEntity(tool.getResourceType()))
									{
										parent.storeItem(tool);
									}

									// The loop stops after one swap, so a single pickup replaces
									// at most one tool.
									break;
								}
							}
						}
					}
				}

				// If no tool was replaced and every tool slot is full, the target is not picked
				// up.
				if (being.anyEmptySlots(SlotType.Tool))
				{
					being.loadResourceFromStructureOrGround(resource, SlotType.Tool);
				}

				being.setIdle(AnimationType.Loading);
			}
			else
			{
				being.setIdle();
			}
		}
	}
}
