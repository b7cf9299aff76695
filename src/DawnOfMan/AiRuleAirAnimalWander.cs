/*
 * Sends a flying animal that has no reference to a random point ahead of it.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class AiRuleAirAnimalWander : AiRule
	{
		private const float WanderDistance			= 80f;

		public AiRuleAirAnimalWander()
		{
		}

		public override bool run(Being being)
		{
			Animal		animal = (Animal)being;

			if (animal.getReference() == null)
			{
				RandomGenerator	rand = Singleton<RandomGenerator>.Instance;
				// Goal is 60 to 100 units ahead (80 × 0.75..1.25) plus up to 80 units to either
				// side.
				Vector3			position = being.getPosition() + being.getDirection() * WanderDistance * rand.range(0.75f, 1.25f) + being.getRight() * WanderDistance * rand.range(-1f, 1f);
				Vector3			terrainSize = TerrainManager.CurrentInstance.getTerrainSize();
				// Clamps x and z to the terrain size and height to 0..100 so the goal stays inside
				// the map.
				position.x = Mathf.Clamp(position.x, 0, terrainSize.x);
				position.y = Mathf.Clamp(position.y, 0, 100);
				position.z = Mathf.Clamp(position.z, 0, terrainSize.z);

				being.flyTo(position, 0.1f);

				return	true;
			}
			return	false;
		}
	}
}
