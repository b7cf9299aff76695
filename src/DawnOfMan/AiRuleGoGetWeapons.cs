/*
 * During a settlement alert, sends an adult sprinting to the best free weapon for one attribute,
 * but only if it beats what the human already carries. onTarget frees a tool slot by dropping the
 * weakest weapon when needed, loads the new one and makes it the active prop.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetWeapons : AiRule
	{
		/// <summary>
		/// The attribute that both weapons and the human's tools are scored by. It is also part of
		/// the rule id.
		/// </summary>
		private ResourceAttribute mAttribute;
		
		public AiRuleGoGetWeapons(ResourceAttribute attribute)
		{
			mAttribute = attribute;
		}

		public override bool run(Being being)
		{
			Human human = (Human) being;
			SettlementManager settlementManager = TransientSingleton<SettlementManager>.CurrentInstance;
			if (settlementManager.getAlertLevel() == AlertLevel.Alert)
			{
				if (being.getAge() >= Age.Adult)
				{
					Resource weapon = EntityManager.CurrentInstance.findBestFreeResourceWithAttribute(being, mAttribute);
					if (weapon != null)
					{
						// Strictly greater is required, so a weapon equal to the human's current
						// tools does not trigger the trip.
						if (weapon.getResourceType().getAttribute(mAttribute) > human.getToolsAttribute(mAttribute))
						{
							human.dropHeavyItemsAndTransport();
							human.actionTo(weapon, 1.0f, 100.0f, this, MoveFlags.Sprint);
							return true;
						}
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being)
		{
			Resource weapon = (Resource) being.getTargetEntity();
			if (weapon != null)
			{
				dropWorstWeapon(being, weapon);

				if (being.anyEmptySlots(SlotType.Tool))
				{
					being.loadResourceFromStructureOrGround(weapon, SlotType.Tool);
				}

				being.setIdle(AnimationType.Loading);
				being.setActiveProp(weapon.getResourceType());
			}
			else
			{
				being.setIdle();
			}
		}

		/// <summary>
		/// Does nothing while a tool slot is free. Otherwise it drops the tool with the lowest
		/// score, taking the larger of its hunting and fighting values.
		/// </summary>
		private void dropWorstWeapon(Being being, Resource newTool)
		{
			if (being.anyEmptySlots(SlotType.Tool))
			{
				return;
			}

			Resource worstWeapon = null;
			int maxScore = int.MaxValue;
			
			for (int i = 0; i < being.getSlotCount(); ++i)
			{
				Slot slot = being.getSlot(i);
				if (slot.getSlotType() == SlotType.Tool)
				{
					Resource tool = slot.getResource();
					if (tool != null)
					{
						ResourceType resourceType = tool.getResourceType();
						int score = Mathf.Max(resourceType.getAttribute(ResourceAttribute.Hunting), resourceType.getAttribute(ResourceAttribute.Fighting));
						// Strict less-than keeps the earliest slot on ties. A spear with hunting 3
						// and fighting 2 scores 3 and loses to a club with hunting 0 and fighting
						// 4, which scores 4.
						if (score < maxScore)
						{
							worstWeapon = tool;
							maxScore = score;
						}
					}
				}
			}
			
			if (worstWeapon != null)
			{
				being.extractItem(worstWeapon);

				Structure parent = newTool.getParentStructure();
				// The dropped weapon is stored where the new one came from, if that structure
				// accepts its type.
				if (parent != null && parent.canStoreEntity(worstWeapon.getResourceType()))
				{
					parent.storeItem(worstWeapon);
				}
			}
		}

		public override string getId()
		{
			return GetType().Name + mAttribute;
		}

		public override bool areTasksAllowed()
		{
			return false;
		}
	}
}
