/*
 * Keeps an animal near its reference: when the reference is not swimming and is 10 to 250 units
 * away, the animal walks to a random point around the reference's target position, moved onto the
 * nearest dry navigation node when one exists.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class AiRuleAnimalFollowReference : AiRule
	{
		private const float				FollowMinDistance			= 2f;
		private const float				FollowMaxDistance			= 5f;
		private const float				FollowTriggerDistance		= 10f;
		private const float				SqrFollowTriggerDistance	= FollowTriggerDistance * FollowTriggerDistance;
		private const float				FollowMaxTriggerDistance	= 250f;
		private const float				SqrFollowMaxTriggerDistance	= FollowMaxTriggerDistance * FollowMaxTriggerDistance;

		public								AiRuleAnimalFollowReference()
		{
		}

		public override bool				run(Being being)
		{
			Animal			animal = (Animal)being;
			Animal			reference = animal.getReference();

			if (reference != null && !reference.isSwimming())
			{
				float		distanceSq = (reference.getPosition() - being.getPosition()).sqrMagnitude;
				// Squared bounds are 100 and 62500; beyond 250 units the animal stops following.
				if (distanceSq > SqrFollowTriggerDistance &&
					distanceSq < SqrFollowMaxTriggerDistance)
				{
					float			pairedMinDistance = animal.getMinHalfSize() + reference.getMaxHalfSize();
					RandomGenerator	rand = Singleton<RandomGenerator>.Instance;
					// Offset radius runs from the paired half sizes to three times that: half
					// sizes 1 and 2 give 3 to 9 units.
					UnityEngine.Vector3		targetPosition = reference.getTargetPosition() + rand.randomFlatDirection() * rand.range(pairedMinDistance, pairedMinDistance * 3f);

					NavigationNode		node = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(targetPosition);

					if (node != null)
					{
						targetPosition = node.getPosition() + rand.randomFlatDirection();
					}

					being.goTo(targetPosition, 1f, this);
					return	true;
				}
			}
			return	false;
		}
	}
}
