/*
 * Sends a human to fetch the materials their current task still needs. run works out the remaining
 * amounts after subtracting what other performers carry or are heading for. For the first type the
 * human lacks, it goes to a free transport holding it, to a water source, or to the best free
 * resource, queuing nearby extra resources as secondary targets. onTarget then loads the resource,
 * attaches the transport or starts water extraction. canPerform checks for a task target, a free
 * slot when crafting, required materials, no irrelevant resources carried, and room left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {

	public class AiRuleTaskGetResource : AiRule {

		/// <summary>
		/// Radius around the first resource within which more resources are gathered on the same
		/// trip, used both when queuing in run and when loading.
		/// </summary>
		private const float SecondaryTargetRadius = 3f;

		public AiRuleTaskGetResource() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			EntityManager entityManager = EntityManager.CurrentInstance;
			if (canPerform(human)) {
				Task task = human.getTask();
				// The returned amounts are a clone, so run may remove entries without changing the
				// task.
				EntityAmounts materialsCount = calculateTaskPredictedRequiredMaterials(task, human);
				if (materialsCount != null && materialsCount.anyEntities()) {
					int liftedCount = 0;
					// Materials required for task can't be carried at once, we will need more than one transfer
					// Get required materials
					int entryCount = materialsCount.getEntryCount();
					for (int i = 0; i < entryCount; i++) {
						EntityAmount entryAmount = materialsCount.getEntry(i);
						// Counts what the human already holds in slots or transport, so partial
						// loads are not fetched again.
						int transpotedCount = human.getContainedAmountInSlotsOrTransport(entryAmount.getResourceType());
						// Materials to transport are pending, go look for them..
						if (transpotedCount < entryAmount.getAmount()) {
							ResourceType resourceType = entryAmount.getResourceType();
							// Looking for transport to go for the materials, bring transport first
							if (human.getAttachedEntity() == null && human.getAge() >= Age.Adult) {
								Transport transport = entityManager.findFreeTransportWithResource(being, resourceType, Task.getMaxResourceFetchDistance(human));
								if (transport != null) {
									human.goTo(transport, this);
									return true;
								}
							}
							// No transport, get closest resource
							Resource closestResource = entityManager.findBestFreeResource(being, resourceType, Task.getMaxResourceFetchDistance(human));
							// Special case
							if (resourceType == EntityTypeConstants.CurrentInstance.getWaterType()) {
								if (fetchWater(human, task, closestResource)) {
									return true;
								}
							}
							bool resourceFound = closestResource != null;
							// Do we need to get more? (for transport)
							if (resourceFound) {
								Transport transport = human.getCurrentTransport();
								// When no transport, go one by one..
								if (transport == null && human.getAge() >= Age.Adult) {
									transport = entityManager.findEmptyTransport(human, human.getPosition(), closestResource.getPosition(), GameplayConstants.TansportSearchRadius);
								}
								int availableSpace = human.countEmptySlots(SlotType.Resource);
								// Trip capacity minus the closest resource, e.g. a transport with
								// 4 empty resource slots leaves 3 more to gather, while a human
								// with 1 free slot leaves 0 and no extras are searched.
								int availableCount = (transport == null ? availableSpace : transport.countEmptySlots(SlotType.Resource)) - 1; // -1 because closest is count
								List<Resource> resources = new List<Resource>();
								if (availableCount > 0) {
									bool transportFull = transport != null;
									// The closest resource's type is taken out of the remaining
									// amounts before searching nearby, so it is not counted twice.
									materialsCount.remove(closestResource.getResourceType());
									resources.AddRange(entityManager.findFreeResourcesNear(closestResource, materialsCount, SecondaryTargetRadius, availableCount, transportFull));
								}
								availableCount -= resources.Count;
								// Materials required for task got full, try to get optional materials..
								if (availableCount > 0) {
									resources.AddRange(entityManager.findFreeResourcesNear(closestResource, task.getOptionalMaterials(), SecondaryTargetRadius, availableCount, false));
								}
								PhysicalEntity target = closestResource;
								if (human.getAttachedEntity() == null) {
									// Only go for the transport if there's not enough space for the carrying resources
									bool hasEnoughSpaceForResources = resources != null && resources.Count <= availableSpace;
									// Also go for the transport when the resource is heavy
									if (transport != null && (!hasEnoughSpaceForResources || closestResource.hasAnyFlag(EntityFlags.Heavy))) {
										target = transport;
									}
								}
								// Very heavy targets need the human free of attachments before
								// moving.
								if (target.hasAnyFlag(EntityFlags.VeryHeavy)) {
									human.detachAll();
								}
								human.goTo(target, this);
								// When the transport is visited first, the closest resource is
								// queued to follow it.
								if (target == transport) {
									human.addSecondaryTarget(closestResource);
								}
								if (resources != null) {
									human.addSecondaryTargets(resources);
								}
								return true;
							}
						}
						// Reached only for types already carried in full, or when no resource of
						// that type was found.
						liftedCount += transpotedCount;
					}
					// Nothing was carried and nothing found for any type, so the task cannot
					// progress and is cleared.
					if (liftedCount == 0) {
						human.clearTask();
					}
				}
			}
			return false;
		}

		private bool fetchWater(Human human, Task task, Resource waterResource) {
			// Distances are measured from the task target, not the human; with no free water
			// resource its distance is MaxValue, so any well or bank beats it.
			Vector3 position = task.getTargetEntity().getPosition();
			Structure wellStructure = EntityManager.CurrentInstance.findNearestOperationalStructure(position, EntityFlags.Well);
			BankRef bankRef = BankManager.CurrentInstance.findNearest(position);
			float resourceDistance = waterResource == null ? float.MaxValue : Vector3.Distance(waterResource.getPosition(), position);
			float bankDistance = Vector3.Distance(bankRef.getPosition(), position);
			// Check for available well
			if (wellStructure != null) {
				float wellDistance = Vector3.Distance(wellStructure.getPosition(), position);
				// A well must be strictly closer than both the free resource and the bank.
				if (wellDistance < resourceDistance && wellDistance < bankDistance) {
					human.goTo(wellStructure, this);
					return true;
				}
			}
			// Otherwise the bank wins only if strictly closer than the free resource; false leaves
			// run to use the resource.
			if (bankDistance < resourceDistance) {
				human.goTo(bankRef, 1, this);
				return true;
			}
			return false;
		}

		private bool canPerform(Human human) {
			Task task = human.getTask();
			if (task == null) {
				return false;
			}
			PhysicalEntity targetEntity = task.getTargetEntity();
			if (targetEntity == null) {
				return false;
			}
			// Craft targets must still have an empty resource slot to receive materials.
			if (task.getMaterialPurpose() == MaterialPurpose.Craft && !targetEntity.anyEmptySlots(SlotType.Resource)) {
				return false;
			}
			EntityAmounts requiredMaterials = task.getRequiredMaterials();
			if (requiredMaterials == null || !requiredMaterials.anyEntities()) {
				return false;
			}
			if (human.hasAnyTaskIrrelevantResources()) {
				return false;
			}
			if (!human.hasSpaceLeftForResources()) {
				return false;
			}
			return true;
		}

		public override void onTarget(Being being) {
			Human human = (Human)being;
			Resource targetResource = being.getTargetEntity() as Resource;
			Transport targetTransport = being.getTargetEntity() as Transport;
			Structure targetStructure = being.getTargetEntity() as Structure;
			BankRef bankRef = being.getTargetTerrainRef() as BankRef;

			// The resource must still exist and be unlocked on arrival; if no branch matches, the
			// task is cleared.
			if (targetResource != null && !targetResource.isDestroyed() && !targetResource.isLocked()) {
				loadResources(human, targetResource);
			} else if (targetTransport != null && targetTransport.canAttachHuman()) {
				attachTransport(human, targetTransport);
			} else if (targetStructure != null && targetStructure.isOperational() && targetStructure.hasAnyFlag(EntityFlags.Well)) {
				human.setState(BeingStateExtractingWater.create(targetStructure, true));
			} else if (bankRef != null) {
				human.setState(BeingStateExtractingWater.create(bankRef));
			} else {
				human.clearTask();
				human.setIdle(AnimationType.Count);
			}
		}

		private void loadResources(Human human, Resource resource) {
			PhysicalEntity attachedEntity = null;
			bool loaded = false;
			// Loading happens only within the resource's target distance plus one unit of its
			// targeting position.
			if ((resource.getTargetingPosition() - human.getPosition()).magnitude < resource.getTargetDistance() + 1) {
				if (resource.hasAnyFlag(EntityFlags.VeryHeavy)) {
					// Very heavy resources are not picked up; the human attaches to the transport
					// holding them and later follows whatever was attached to it before.
					Transport transport = resource.getParent() as Transport;
					if (transport.canAttachHuman()) {
						attachedEntity = transport.getAttachedEntity();
						transport.attach(human);
						loaded = true;
					}
				} else {
					// Loads the resource together with queued secondary targets inside the
					// secondary radius.
					loaded = human.loadResources(resource, human.getSecondaryTargets(), SecondaryTargetRadius);
				}
			}
			if (loaded) {
				if (attachedEntity != null) {
					human.setState(BeingStateFollowing.create(attachedEntity));
				} else {
					human.setIdle(AnimationType.Loading);
				}
			} else {
				human.clearTask();
				human.setIdle(AnimationType.Count);
			}
		}

		private void attachTransport(Human human, Transport transport) {
			if (human.getAttachedEntity() != null) {
				throw new MeldeMex.GameException("Trying to attach transport " + transport + " to " + human + ", but already has: " + human.getAttachedEntity() + " attached, task: " + human.getTask());
			}
			EntityList<PhysicalEntity> secondaryTargets = human.getSecondaryTargets();
			// The first secondary target becomes the next destination once the transport is
			// attached.
			if (secondaryTargets != null && secondaryTargets[0] != null) {
				transport.attachHuman(human);
				PhysicalEntity targetEntity = secondaryTargets[0];
				human.goTo(targetEntity, this);
				human.addSecondaryTargets(secondaryTargets, targetEntity);
			} else {
				// With nothing queued, the transport is kept only if it already holds resources;
				// an empty one means the trip failed and the task is cleared.
				if (transport.isCarrying(SlotType.Resource)) {
					transport.attachHuman(human);
				} else {
					human.clearTask();
				}
				human.setIdle(AnimationType.Count);
			}
		}

		private EntityAmounts calculateTaskPredictedRequiredMaterials(Task task, Human human) {
			// A sole performer needs the full amounts; otherwise each other performer's non-empty
			// slots, transport slots and targets remove their type once from the remaining
			// amounts.
			if (task.getPerformerCount() == 1 && task.getPerformer(0) == human) {
				// Solo tasks
				return task.getRequiredMaterials().clone();
			} else {
				EntityAmounts remainingEntities = task.getRequiredMaterials().clone();
				int performerCount = task.getPerformerCount();
				for (int i = 0; i < performerCount; i++) {
					Human performer = task.getPerformer(i);
					// Skip checking self
					if (performer != human) {
						// Remove carried materials from remaining amounts
						removeSlotMaterials(remainingEntities, performer);
						// Also check the transported materials
						Transport transport = performer.getCurrentTransport();
						if (transport != null) {
							removeSlotMaterials(remainingEntities, transport);
						}
						// Finally remove found and still not picked
						Entity targetEntity = performer.getTargetEntity();
						if (targetEntity != null) {
							EntityType type = targetEntity.getEntityType();
							if (remainingEntities.getAmount(type) > 0) {
								remainingEntities.remove(type);
							}
							EntityList<PhysicalEntity> secondaryTargets = performer.getSecondaryTargets();
							if (secondaryTargets != null) {
								int secondaryTargetCount = secondaryTargets.Count;
								for (int j = 0; j < secondaryTargetCount; j++) {
									PhysicalEntity secondaryTarget = secondaryTargets[j];
									if (secondaryTarget != null) {
										EntityType entityType = secondaryTarget.getEntityType();
										if (remainingEntities.getAmount(entityType) > 0) {
											remainingEntities.remove(entityType);
										}
									}
								}
							}
						}
					}
				}
				return remainingEntities;
			}
		}

		private void removeSlotMaterials(EntityAmounts amounts, PhysicalEntity entity) {
			int slotCount = entity.getSlotCount();
			for (int i = 0; i < slotCount; i++) {
				Slot slot = entity.getSlot(i);
				if (slot.getAmount() > 0) {
					EntityType type = slot.getEntity(0).getEntityType();
					// Very heavy items in a transport are subtracted only when it already has its
					// maximum attachments, e.g. max 2 with 2 attached.
					if (type.hasAnyFlag(EntityFlags.VeryHeavy) && entity is Transport) {
						// Only count as removeable if attachments == (max - 1)
						// The entity with max attachments is the one performing the task, it shouldn't be part of this calculation
						Transport entityTransport = entity as Transport;
						if (entityTransport.getAttachmentCount() >= entityTransport.getTransportType().getMaxAttachments()) {
							amounts.remove(type);
						}
					} else {
						if (amounts.getAmount(type) > 0) {
							amounts.remove(type);
						}
					}
				}
			}
		}

	}

}
