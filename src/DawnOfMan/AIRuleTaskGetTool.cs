/*
 * Sends a human to pick up a tool the current task needs. run goes for a tool with the primary
 * attribute wherever it is, clearing the task if none exists. It goes for a secondary-attribute
 * tool only within 50 units. onTarget frees a tool slot if needed, loads the reached resource as a
 * tool, and also takes a secondary tool from the same storage; the task is cleared when the
 * primary pickup fails.
 */
using UnityEngine;

namespace DawnOfMan {

	public class AiRuleTaskGetTool : AiRule {

		private const float SecondaryAttributeDistance = 50f;

		public AiRuleTaskGetTool() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			Task task = human.getTask();
			if (task != null) {
				ResourceAttribute resourceAttribute = task.getAttribute();
				if (resourceAttribute != ResourceAttribute.Count && !human.hasTool(resourceAttribute, false)) {
					Resource closestResource = EntityManager.CurrentInstance.findBestFreeResourceWithAttribute(being, resourceAttribute);
					if (closestResource != null) {
						human.goTo(closestResource, this);
						return true;
					} else {
						// run still returns true here although no move was issued.
						human.clearTask();
						return true;
					}
				}
				ResourceAttribute secondaryAttributeType = task.getSecondaryAttribute();
				if (secondaryAttributeType != ResourceAttribute.Count && !human.hasTool(secondaryAttributeType, false)) {
					Resource closestResource = EntityManager.CurrentInstance.findBestFreeResourceWithAttribute(being, secondaryAttributeType);
					if (closestResource != null && Vector3.Distance(closestResource.getPosition(), being.getPosition()) < SecondaryAttributeDistance) {
						human.goTo(closestResource, this);
						return true;
					}
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			Human human = (Human)being;
			Task task = human.getTask();
			// Only tasks that still require a tool are handled; otherwise the human just goes
			// idle.
			if (task != null && task.getAttribute() != ResourceAttribute.Count) {
				bool gotTool = false;
				Resource targetResource = (Resource)being.getTargetEntity();
				if (targetResource != null) {
					// With no free tool slot, a tool lacking the primary attribute is returned to
					// the storage or dropped first.
					ensureFreeSlot(being, targetResource, task.getAttribute());
					if (being.anySpaceLeft(SlotType.Tool)) {
						if (being.loadResourceFromStructureOrGround(targetResource, SlotType.Tool)) {
							gotTool = true;
						}
						// The secondary tool can only come from the same structure, and only if it
						// carries the Storage flag.
						ResourceAttribute attribute = task.getSecondaryAttribute();
						if (!human.hasTool(attribute, false)) {
							Structure structure = targetResource.getParentStructure();
							if (attribute != ResourceAttribute.Count) {
								if (structure != null && structure.hasAnyFlag(EntityFlags.Storage)) {
									Resource resource = structure.findTool(attribute, false);
									if (resource != null) {
										structure.transferItemTo(being, resource, SlotType.Count);
									}
								}
							}
						}
					}
				}
				// gotTool reflects only the reached resource; missing the secondary tool does not
				// clear the task.
				if (!gotTool) {
					human.clearTask();
				}
			}
			being.setIdle(AnimationType.Count);
		}

		private void ensureFreeSlot(Being being, Resource resource, ResourceAttribute primaryAttribute) {
			if (!being.anySpaceLeft(SlotType.Tool)) {
				Structure structure = resource.getParentStructure();
				Resource tool = findToolWithoutAttribute(being, primaryAttribute);
				if (tool != null) {
					// The old tool goes back into the structure the new one came from; from the
					// ground, or on failed transfer, it is extracted.
					if (structure == null || !being.transferItemTo(structure, tool, SlotType.Count)) {
						being.extractItem(tool);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first tool whose type has zero of the attribute, or null when every tool has
		/// it, in which case no room is made and loading is skipped.
		/// </summary>
		private Resource findToolWithoutAttribute(Being being, ResourceAttribute attribute) {
			int slotCount = being.getSlotCount();
			for (int i = 0; i < slotCount; i++) {
				Slot slot = being.getSlot(i);
				if (slot.getSlotType() == SlotType.Tool && slot.getAmount() > 0) {
					Resource resource = slot.getResource();
					if (resource != null) {
						if (resource.getResourceType().getAttribute(attribute) == 0) {
							return resource;
						}
					}
				}
			}
			return null;
		}

	}

}
