/*
 * Sends a human carrying a storable resource to unload it, unless they had a direct task recently
 * or the settlement is on alert. run prefers the best storage for that resource type and otherwise
 * falls back to a point in front of the nearest storage structure. onTarget stores everything from
 * the human and their transport into the reached structure. When there is no structure target, it
 * drops everything on the ground instead.
 */
using UnityEngine;

namespace DawnOfMan {

	public class AiRuleGoStoreResource : AiRule {

		public AiRuleGoStoreResource() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			if (canPerform(human)) {
				PhysicalEntityType resourceType = human.getStoreableResource();
				if (resourceType != null) {
					if (human.getCurrentTransport() == null) {
						human.setAutoResourceProp(); // Hands might be empty, setup resource prop
					}
					EntityManager entityManager = EntityManager.CurrentInstance;
					// The cast requires getStoreableResource to hand back a ResourceType.
					Structure storage = entityManager.findBestStorage(being, (ResourceType)resourceType);
					if (storage != null) {
						human.goTo(storage, this);
						return true;
					} else {
						storage = entityManager.findNearestStorageStructure(human);
						if (storage != null) {
							// The point sits the structure's largest half size ahead along its
							// facing direction.
							human.goTo(storage.getPosition() + storage.getDirection() * storage.getMaxHalfSize(), 1f, this);
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool canPerform(Human human) {
			if (human.hadDirectTaskRecently()) {
				return false;
			}
			// When alert no storage is available, don't bother checking
			if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert) {
				return false;
			}
			return true;
		}

		public override void onTarget(Being being) {
			Human human = being as Human;
			Structure structure = being.getTargetEntity() as Structure;
			if (structure != null) {
				human.storeAllResources(structure, SlotType.Resource);
				// Transport
				Transport transport = human.getCurrentTransport();
				if (transport != null) {
					transport.storeAllResources(structure, SlotType.Resource);
					transport.updateProps();
					// Once the transport is emptied into storage, the human lets go of the
					// attached entity.
					human.detach(human.getAttachedEntity());
				}
			} else {
				human.dropItems(SlotType.Resource);
				Transport transport = human.getCurrentTransport();
				if (transport != null) {
					transport.dropAllItems();
					transport.updateProps();
				}
			}
			// These resets run in both branches: prop reset, wander time zeroed and the unloading
			// animation played.
			human.setActiveProp();
			human.setWanderTime(0);
			human.setIdle(AnimationType.Unloading);
		}

	}

}
