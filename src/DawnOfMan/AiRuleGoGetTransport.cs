/*
 * Sends an unoccupied, non-young human to attach to a free transport outside of alerts. A
 * transport that already carries resources is always worth fetching. An empty one is fetched only
 * when it sits more than 100 units from the nearest storage.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetTransport : AiRule
	{
		public AiRuleGoGetTransport()
		{
		}
		
		public override bool run(Being being)
		{
			if (canPerform((Human) being))
			{
				// A loaded transport is preferred. Any free transport is used only when none is
				// loaded.
				Transport transport = EntityManager.CurrentInstance.findNearestFreeLoadedTransport(being);
				
				if (transport == null)
				{
					transport = EntityManager.CurrentInstance.findNearestFreeTransport(being);
				}

				if (transport != null)
				{
					if (transport.isCarrying(SlotType.Resource))
					{
						being.goTo(transport, this);
						return true;
					}
					else
					{
						Vector3 transportPosition = transport.getPosition();
						Structure storage = EntityManager.CurrentInstance.findNearestStorageStructure(being);
						if (storage != null)
						{
							// 10000 is 100 squared, so this compares distances without a square
							// root. With no storage found, an empty transport is left alone.
							if ((storage.getPosition() - transportPosition).sqrMagnitude > 10000f)
							{
								being.goTo(transport, this);
								return true;
							}
						}
					}
				}
			}

			return false;
		}
		
		private bool canPerform(Human human)
		{
			if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert)
			{
				return false;
			}
			
			if (human.isCarrying(SlotType.Resource))
			{
				return false;
			}
			
			if (human.hasAnyBehaviorFlag(BehaviorFlags.NoTasks))
			{
				return false;
			}
			
			if (human.getAttachedEntity() != null)
			{
				return false;
			}
			
			if (human.getAge() == Age.Young)
			{
				return false;
			}
			
			return true;
		}

		public override void onTarget(Being being)
		{
			Transport transport = being.getTargetEntity() as Transport;
			if (transport != null && transport.canAttachHuman())
			{
				transport.attachHuman((Human) being);
			}

			// The human goes idle whether or not the attach succeeded.
			being.setIdle();
		}
		
		public override bool areTasksAllowed()
		{
			return false;
		}
	}
}
