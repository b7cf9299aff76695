/*
 * Makes an animal flee danger. Moving dangers are checked only when the animal is due: a free
 * animal searches for the nearest critical danger for its type, one with a reference uses that
 * reference's threat, and within 20 units (10 if concealed) it flees. Non-domestic free animals
 * also flee static dangers within 30 units.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;
    
	public class AiRuleAnimalEscapeDanger : AiRule
	{
		private const float				EscapeDistance			= 20f;
		private const float				StructureEscapeDistance	= 30f;

		public AiRuleAnimalEscapeDanger()
		{
		}

		public override bool			run(Being being)
		{
			Animal		animal		= (Animal)being;

			if (canPerform(animal))
			{ 
				if (animal.hasToCheckDanger())
				{
					PhysicalEntity		danger = null;

					if (animal.getReference() == null)
					{
						danger = EntityManager.CurrentInstance.findNearestCriticalDanger(being.getPosition(), animal.getAnimalType());
					}
					else
					{
						danger = animal.getReference().getThreat();
					}
					
					if (danger != null)
					{
						Vector3		fromDanger = being.getPosition() - danger.getPosition();
						// Concealed dangers are noticed at half range, 10 units instead of 20.
						float		escapeDistance = danger.isConcealed() ? EscapeDistance / 2f : EscapeDistance;
						float		distanceToDanger = fromDanger.magnitude;
						

						if (distanceToDanger < escapeDistance)
						{
							RandomGenerator		rand		= Singleton<RandomGenerator>.Instance;
							MoveFlags			moveFlags	= animal.getAnimalType().isPredator() ? MoveFlags.None : MoveFlags.HurryUp;
							
							// The flee point is 40 units away, twice EscapeDistance; predators
							// move normally while others hurry.
							animal.actionTo(calculateEscapePosition(danger.getPosition(), being.getPosition(), EscapeDistance * 2f), 
								2f, float.MaxValue, this, moveFlags);
							
							if (animal.getReference() == null)
							{
							 	animal.onEscapeThreat(danger);
							}
							return	true;
						}
						else if (distanceToDanger > 50f)
						{
							// Far dangers push the next check back linearly: at 150 units the
							// value passed is (150 - 50) / 50 = 2.
							animal.setNextDangerCheck((distanceToDanger - 50f) / 50f);
						}
					}
				}

				if (!being.hasAnyFlag(EntityFlags.Domestic))
				{
					if (animal.getReference() == null)
					{
						PhysicalEntity		structure = EntityManager.CurrentInstance.findNearestStaticDanger(being.getPosition(), animal.getAnimalType());

						if (structure != null)
						{
							if ((being.getPosition() - structure.getPosition()).magnitude < StructureEscapeDistance)
							{
								RandomGenerator		rand = Singleton<RandomGenerator>.Instance;

								being.goTo(calculateEscapePosition(structure.getPosition(), being.getPosition(), EscapeDistance * 2f), 
									4f, this);

								return	true;
							}
						}
					}
				}
			}
			return	false;
		}

		/// <summary>
		/// Returning false lets later rules in the list act: the rule is skipped while a human is
		/// attached, during a settlement attack, or for a predator whose nutrition is critical.
		/// </summary>
		private bool				canPerform(Animal animal)
		{
			if (animal.getAttached<Human>() != null)
			{
				return	false;
			}
			else if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement))
			{
				return	false;
			}
			else
			{
				if (animal.getAnimalType().isPredator() && animal.getNutrition().isCritical())
				{
					return	false;
				}
			}

			return	true;
		}

		/// <summary>
		/// Moves escapeDistance from ourPosition directly away from the attacker, adds a random
		/// sideways offset of up to ±escapeDistance along the cross product with the up vector,
		/// then snaps to the nearest walkable node with up to 1 unit of jitter. Example: attacker
		/// at the origin and us 3 units along x with distance 40 gives a raw goal 43 units along x,
		/// shifted sideways.
		/// </summary>
		public static Vector3		calculateEscapePosition(Vector3 attackerPosition, Vector3 ourPosition, float escapeDistance)
		{
			RandomGenerator		rand	= Singleton<RandomGenerator>.Instance;

			// Calculate the priority direction
			Vector3		attackerToAnimal = ourPosition - attackerPosition;
			float		sqrDir = attackerToAnimal.sqrMagnitude;	// This sqrMagnitude avoids the point being exactly in the same position as the attacker (which generates NAN or INFINITE)
			Vector3		priorityDir = sqrDir > 1f ? attackerToAnimal.normalized : rand.randomFlatDirection();
			Vector3		priorityDirLeft = Vector3.Cross(priorityDir, Constants.Vector3Up);

			Vector3		targetPosition = ourPosition + priorityDir * escapeDistance + priorityDirLeft * rand.range(- escapeDistance, escapeDistance);
			
			return	EntityManager.CurrentInstance.findNearestWalkableNode(targetPosition).getPosition() + rand.rangeFlatVector(1f);
		}
	}
}
