/*
 * Delivers materials a human carries, in hands or in a transport, to the target of their current
 * task. run only moves the human when the target is reachable and at least one carried resource
 * type still has a positive required amount. The hand check runs before the transport check and
 * uses the task's move flags, while the transport move uses none. onTarget re-checks that the task
 * is still current and that the buildable accepts material. It then delivers required and then
 * optional materials, working from a copy of each list.
 */
namespace DawnOfMan {

	public class AiRuleTaskDeliverResource : AiRule {

		public AiRuleTaskDeliverResource() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			Task task = human.getTask();
			if (task != null) {
				PhysicalEntity targetEntity = task.getTargetEntity();
				// Craft tasks need a free resource slot on the target; other purposes skip that
				// check.
				if (targetEntity != null && (targetEntity.anyEmptySlots(SlotType.Resource) || task.getMaterialPurpose() != MaterialPurpose.Craft)) {
					EntityAmounts requiredMaterials = task.getRequiredMaterials();
					if (requiredMaterials != null && requiredMaterials.getEntryCount() > 0) {
						if (human.reachable(targetEntity)) {
							// Add carried materials
							if (human.containsAny<ResourceType>()) {
								int slotCount = human.getSlotCount();
								for (int i = 0; i < slotCount; i++) {
									Slot slot = human.getSlot(i);
									ResourceType resourceType = slot.getEntityType() as ResourceType;
									if (resourceType != null) {
										if (requiredMaterials.getAmount(resourceType) > 0) {
											human.setAutoResourceProp();
											// A matching carried type is enough to start the trip;
											// amounts are settled on arrival in deliverMaterials.
											human.goTo(targetEntity, task.getDeliverResourceTargetDistance(), this, task.getMoveFlags(), task);
											return true;
										}
									}
								}
							}
							// Add transport
							Transport transport = human.getCurrentTransport();
							if (transport != null && transport.containsAny<ResourceType>()) {
								int slotCount = transport.getSlotCount();
								for (int i = 0; i < slotCount; i++) {
									Slot slot = transport.getSlot(i);
									ResourceType resourceType = slot.getEntityType() as ResourceType;
									if (resourceType != null) {
										if (requiredMaterials.getAmount(resourceType) > 0) {
											human.setAutoResourceProp();
											human.goTo(targetEntity, task.getDeliverResourceTargetDistance(), this, MoveFlags.None, task);
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			Buildable buildable = (Buildable)being.getTargetEntity();
			Human human = (Human)being;
			Task task = human.getTaskParameter();
			// onTarget delivers only if the task parameter still equals the current task, so a
			// task changed en route ends in idle without unloading.
			if (task != null && buildable != null && task == human.getTask() && buildable.canAddMaterial(task.getMaterialPurpose())) {
				deliverMaterials(buildable, human, task.getRequiredMaterials(), task);
				// Optional materials are delivered after required ones, from whatever the human
				// and transport still carry.
				deliverMaterials(buildable, human, task.getOptionalMaterials(), task);
				being.detachAll();
				being.setIdle(AnimationType.Unloading);
			} else {
				being.setIdle(AnimationType.Count);
			}
			human.setActiveProp();
		}

		private void deliverMaterials(Buildable buildable, Human human, EntityAmounts materials, Task task) {
			if (materials != null) {
				MaterialPurpose purpose = task.getMaterialPurpose();
				// Make a copy in order to support duplicates
				materials = materials.clone();
				// Human
				int carriedSlotCount = human.getSlotCount();
				// Each slot offers only its first entity, and after a delivery that type is
				// removed from the copy, so later slots are checked against the reduced amounts.
				for (int i = 0; i < carriedSlotCount; i++) {
					Slot slot = human.getSlot(i);
					if (slot.getAmount() > 0) {
						Resource resource = (Resource)slot.getEntity(0);
						if (materials.getAmount(resource.getResourceType()) > 0) {
							buildable.addMaterial(human, resource, purpose);
							materials.remove(resource.getResourceType());
						}
					}
				}
				// Transport
				Transport transport = human.getCurrentTransport();
				if (transport != null) {
					int transportSlotCount = transport.getSlotCount();
					for (int i = 0; i < transportSlotCount; i++) {
						Slot slot = transport.getSlot(i);
						if (slot.getAmount() > 0) {
							Resource resource = (Resource)slot.getEntity(0);
							if (materials.getAmount(resource.getResourceType()) > 0) {
								buildable.addMaterial(transport, resource, purpose);
								materials.remove(resource.getResourceType());
							}
						}
					}
					// Destroy unbuildable transport
					if (transport.hasAnyFlag(EntityFlags.Unbuildable)) {
						transport.detachAll();
						transport.recycle();
						EntityManager.CurrentInstance.destroyPhysicalEntity(transport);
					}
					transport.updateProps();
				}
			}
		}

	}

}
