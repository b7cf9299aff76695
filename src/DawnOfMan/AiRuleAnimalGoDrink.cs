/*
 * Sends a thirsty animal with no attached human to shallow water and switches it to drinking on
 * arrival. A free animal targets a bank away from danger, while one with a reference goes only
 * when the reference is drinking or the animal is player controlled, using the shallow-water node
 * nearest itself.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class AiRuleAnimalGoDrink : AiRule
	{
		private const float				MaxDangerDistance = 50;

		public AiRuleAnimalGoDrink()
		{
		}

		public override bool			run(Being being)
		{
			Stat		hydration = being.getHydration();

			if (hydration.isLow() && being.getAttached<Human>() == null)
			{
				Animal		animal = (Animal)being;
				Animal		reference = animal.getReference();
				NavigationNode node = null;
				if (reference == null)
				{
					BankRef	bank = findDrinkBank(animal.getAnimalType(), animal.getPosition());
					UnityEngine.Vector3	nodePosition = bank.getPosition();

					// So the animal does not touch the bank when going to drink
					UnityEngine.Vector3		position = animal.getPosition() - nodePosition;
					// Pulls the goal 10 units back toward the animal; skipped within 1 unit, where
					// the direction is undefined.
					if (position.sqrMagnitude > 1f)
					{
						nodePosition += position.normalized * 10f;
					}
					node = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(nodePosition, NodeFlags.ShallowWater);
				}
				else
				{
					if (reference.isDrinking() || animal.isPlayerControlled())
					{
						node = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(animal.getPosition(), NodeFlags.ShallowWater);
					}
				}

				if (node != null)
				{
					node = AiRuleDrink.getDrinkingNodeNearby(node);
					being.goTo(node.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f), 0.5f, this);

					return	true;
				}
			}
			return	false;
		}

		public override void		onTarget(Being being)
		{
			being.setState(BeingStateDrinking.create());
		}

		/// <summary>
		/// If danger lies within 50 units of the nearest bank, probes banks 50 and 100 units along
		/// its tangent in the order +50, -50, +100, -100; the first with danger beyond 50 is taken
		/// at once, otherwise the bank with the farthest danger seen is kept.
		/// </summary>
		private BankRef				findDrinkBank(AnimalType animalType, UnityEngine.Vector3 position)
		{
			BankRef			bank = BankManager.CurrentInstance.findNearest(position);
			float			distance = calculateDangerDistance(bank, animalType);

			if (distance < MaxDangerDistance)
			{
				UnityEngine.Vector3		bankTangent = bank.getBank().getTangent();
				float[]				distances = new float[] { AiRuleAnimalGoDrink.MaxDangerDistance, -50f, 100f, -100f };

				for (int i = 0; i < distances.Length; i++)
				{
					BankRef		otherBank = BankManager.CurrentInstance.findNearest(position + bankTangent * distances[i]);
					float		otherDistance = calculateDangerDistance(otherBank, animalType);

					if (otherDistance > AiRuleAnimalGoDrink.MaxDangerDistance)
					{
						bank = otherBank;
						break;
					}
					else if (otherDistance > distance)
					{
						bank = otherBank;
						distance = otherDistance;
					}
				}
			}

			return	bank;
		}

		/// <summary>
		/// Returns float.MaxValue when no static danger exists, so such a bank always passes the
		/// 50-unit test.
		/// </summary>
		private float				calculateDangerDistance(BankRef bank, AnimalType animalType)
		{
			PhysicalEntity		danger = EntityManager.CurrentInstance.findNearestStaticDanger(bank.getPosition(), animalType);

			if (danger != null)
			{
				return	UnityEngine.Vector3.Distance(danger.getPosition(), bank.getPosition());
			}
			return	float.MaxValue;
		}

		public override string		getDescription()
		{
			return	StringList.get("description_going_to_drink");
		}
	}
}
