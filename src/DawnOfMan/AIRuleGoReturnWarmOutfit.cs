/*
 * When the season temperature is above 20 and outfit changes are allowed, a human wearing an
 * outfit with warmth above 1 is sent to take it off. run tries three targets in order: the best
 * storage for that outfit type, then the nearest storage structure, then the nearest regular
 * structure. Each is used only if it lies within 100 units. onTarget then hands the outfit to the
 * reached structure or drops it.
 */
using UnityEngine;

namespace DawnOfMan {
	public class AiRuleGoReturnWarmOutfit : AiRule {

		private const float MaxDistance = 100;
		/// <summary>
		/// Squared so run can compare sqrMagnitude without a square root; 100 becomes 10000.
		/// </summary>
		private const float SqrMaxDistance = MaxDistance * MaxDistance;

		public AiRuleGoReturnWarmOutfit() {
		}

		public override bool run(Being being) {
			Human human = (Human)being;
			SeasonManager seasonManager = SeasonManager.CurrentInstance;
			float temperature = seasonManager.getTemperature();
			if (temperature > 20f && !human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange)) {
				Resource outfitResource = human.getOutfit();
				if (outfitResource != null) {
					ResourceType resourceType = outfitResource.getResourceType();
					int warmth = resourceType.getAttribute(ResourceAttribute.Warmth);
					if (warmth > 1) {
						EntityManager entityManager = EntityManager.CurrentInstance;
						Structure storage = entityManager.findBestStorage(being, resourceType);
						if (storage != null && (storage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance) {
							human.dropHeavyItemsAndTransport();
							human.goTo(storage, this);
							return true;
						}
						// Reached only when there is no best storage or it is too far away.
						storage = entityManager.findNearestStorageStructure(human);
						if (storage != null && (storage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance) {
							human.dropHeavyItemsAndTransport();
							// Moves to a point offset from the structure along its facing by its
							// largest half size, e.g. position (10,0,0), direction (0,0,1), half
							// size 3 gives (10,0,3).
							human.goTo(storage.getPosition() + storage.getDirection() * storage.getMaxHalfSize(), 1f, this);
							return true;
						}
						storage = entityManager.findNearestRegularStructure(being);
						if (storage != null && (storage.getPosition() - human.getPosition()).sqrMagnitude < SqrMaxDistance) {
							human.dropHeavyItemsAndTransport();
							human.goTo(storage.getPosition() + storage.getDirection() * storage.getMaxHalfSize(), 1f, this);
							return true;
						}
					}
				}
			}
			return false;
		}

		public override void onTarget(Being being) {
			Human human = (Human)being;
			Resource outfit = human.getOutfit();
			if (outfit != null) {
				Structure storage = being.getTargetEntity() as Structure;
				if (storage != null && storage.isOperational()) {
					// A failed transfer into an operational structure falls back to extracting the
					// outfit, as does a missing or non-operational target.
					if (!being.transferItemTo(storage, outfit, SlotType.Count)) {
						being.extractItem(outfit);
					}
				} else {
					being.extractItem(outfit);
				}
				human.rectivate();
			}
			// Idle is set whether or not the human still had an outfit on arrival.
			being.setIdle(AnimationType.Count);
		}

	}

}
