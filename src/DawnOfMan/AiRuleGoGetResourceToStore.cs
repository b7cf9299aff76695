/*
 * Sends a human to pick up an unstored resource, plus any extras within 8 units, so they can be
 * stored. run checks eligibility, picks a resource that is worth the trip, optionally brings a
 * transport and queues secondary targets before walking. onTarget either loads the resource and
 * nearby extras, or attaches to the reached transport and moves on to the first queued target. The
 * transport path therefore takes two onTarget calls, first at the transport and then at the
 * resource.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleGoGetResourceToStore : AiRule
	{
		private const float SecondaryTargetRadius = 8f;
		/// <summary>
		/// Resources farther than 500 units are ignored. The squared form, 250000, is compared
		/// against sqrMagnitude.
		/// </summary>
		private const float MaxRadius = 500f;
		private const float SqrMaxRadius = MaxRadius * MaxRadius;

		public AiRuleGoGetResourceToStore()
		{
		}

		public override bool run(Being being)
		{
			Human human = being as Human;
			if (canPerform(human))
			{
				EntityManager em = EntityManager.CurrentInstance;
				
				Resource resource = em.findBestUnstoredResource(human);
				if (resource != null && isWorthGoingToGet(human, resource))
				{		
					if (em.anyStorage(resource.getResourceType()))
					{
						Transport currentTransport = human.getCurrentTransport();
						Transport transport = currentTransport;
						
						// Only adults get a free transport found for them. A transport already in
						// use is kept for any age.
						if (transport == null && human.getAge() >= Age.Adult)
						{
							transport = em.findFreeTransport(human, human.getPosition(), resource.getPosition(), GameplayConstants.TansportSearchRadius);
						}

						int numSlots = human.countEmptySlots(SlotType.Resource);
						
						// One slot is kept for the main resource. Four empty slots allow up to
						// three secondary targets.
						int maxItems = (transport == null ? numSlots : transport.countEmptySlots(SlotType.Resource)) - 1;
						
						List<Resource> secondaryTargets = null;

						if (canFetchSecondaryTargets(human, resource, transport))
						{
							bool healthPreOccupation = transport != null;
							secondaryTargets = em.findUnstoredResourcesNear(human, resource, SecondaryTargetRadius, maxItems, healthPreOccupation);
						}
						
						PhysicalEntity target = resource;
						if (human.getAttachedEntity() == null)
						{
							// move to transport if there are more than capacity resources nearby or if resource is heavy
							bool moveToTransport = (secondaryTargets != null && secondaryTargets.Count > numSlots);
							if (transport != null && (moveToTransport || resource.hasAnyFlag(EntityFlags.Heavy)))
							{
								target = transport;
							}
						}

						human.goTo(target, this);
						
						if (target == transport)
						{
							// When walking to the transport first, the main resource is queued so
							// it is fetched after attaching.
							human.addSecondaryTarget(resource);
						}
						
						if (secondaryTargets != null)
						{
							human.addSecondaryTargets(secondaryTargets);
						}

						// The task is cleared after setting up the walk, so this trip replaces
						// whatever task was current.
						human.clearTask();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Refuses the rule when tasks are blocked by behavior, a direct task was recent, the
		/// settlement is on alert, the human is not allowed to fetch for storage, or it has no
		/// resource space left.
		/// </summary>
		private bool canPerform(Human human)
		{
			if (human.hasAnyBehaviorFlag(BehaviorFlags.NoTasks))
			{
				return false;
			}

			if (human.hadDirectTaskRecently())
			{
				return false;
			}
			
			SettlementManager settlementManager = TransientSingleton<SettlementManager>.CurrentInstance;
			if (settlementManager.getAlertLevel() == AlertLevel.Alert)
			{
				return false;
			}

			if (!human.canGoGetResourcesToStore())
			{
				return false;
			}
			
			if (!human.hasSpaceLeftForResources())
			{
				return false;
			}

			return true;
		}

		public override void onTarget(Being being)
		{
			Human human = (Human) being;
			Resource resource = being.getTargetEntity() as Resource;
			bool moveOn = true;
			if (resource != null && !resource.isLocked())
			{
				if (!resource.isDestroyed())
				{
					Vector3 d = resource.getPosition() - being.getPosition();
					// Height is ignored, so only horizontal distance counts against the target
					// distance plus 1.
					d.y = 0;
					if (d.magnitude < resource.getTargetDistance() + 1.0f)
					{
						// Loads the resource along with queued targets within the secondary
						// radius. If loading fails, moveOn stays true and the human idles.
						if (human.loadResources(resource, human.getSecondaryTargets(), SecondaryTargetRadius))
						{
							human.setIdle(AnimationType.Loading);
							moveOn = false;
						}
					}
				}
			}
			else
			{
				Transport transport = being.getTargetEntity() as Transport;
				if (transport != null && transport.canAttachHuman())
				{
					EntityList<PhysicalEntity> targets = human.getSecondaryTargets();
					
					// The first queued target is taken as the next destination once the human is
					// attached.
					PhysicalEntity entityToStore = targets[0];
					if (entityToStore != null)
					{
						transport.attachHuman(human);
						human.goTo(entityToStore, this);
						human.addSecondaryTargets(targets, entityToStore);

						moveOn = false;
					}
				}
			}
			
			if (moveOn)
			{
				human.setIdle();
			}
		}

		/// <summary>
		/// A resource within range is worth it when the human carries no resources. If it does
		/// carry some, a storage must exist for the type and lie farther than the resource.
		/// Resource at 20 and storage at 50 qualifies; storage at 10 does not.
		/// </summary>
		private bool isWorthGoingToGet(Human human, Resource resource)
		{
			Vector3 humanPosition = human.getPosition();
			float sqrDist = (resource.getPosition() - humanPosition).sqrMagnitude;
			
			if (sqrDist > SqrMaxRadius)
			{
				return false;
			}

			bool isCarrying = human.isCarrying(SlotType.Resource);
			Structure storage = null;
			if (isCarrying)
			{
				storage = EntityManager.CurrentInstance.findBestStorage(human, resource.getResourceType());
			}

			return (!isCarrying || storage != null && (storage.getPosition() - humanPosition).sqrMagnitude > sqrDist);
		}

		/// <summary>
		/// Young humans fetch no extras, and a heavy resource allows extras only with a transport.
		/// </summary>
		private bool canFetchSecondaryTargets(Human human, Resource resource, Transport transport)
		{
			if (human.getAge() == Age.Young)
			{
				return false;
			}

			if (resource.hasAnyFlag(EntityFlags.Heavy) && transport == null)
			{
				return false;
			}

			return true;
		}
	}
}
