/*
 * Drives an animal flagged as attacking the settlement toward the nearest regular structure. Once
 * within 40 units of flat distance it raises the danger alarm and goes after the nearest raider
 * target, starting melee when it arrives.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class AiRuleAnimalAttackSettlement : AiRule
	{
		private const float				SettlementAproachDistance	= 40f;
		/// <summary>
		/// Squared so it compares directly with flatSqrDistance.
		/// </summary>
		private const float				SqrSettlementAproachDistance	= SettlementAproachDistance * SettlementAproachDistance;

		public AiRuleAnimalAttackSettlement()
		{
		}

		public override bool			run(Being being)
		{
			Animal		animal = (Animal)being;

			if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement))
			{
				EntityManager		entityManager = EntityManager.CurrentInstance;
				Structure			structure = entityManager.findNearestRegularStructure(being);

				if (structure != null)
				{
					Vector3			structurePosition = structure.getPosition();

					if (MathUtil.flatSqrDistance(structurePosition, animal.getPosition()) < SqrSettlementAproachDistance)
					{
						// Screams of somebody coming
						AttackManager.CurrentInstance.onDanger(animal);

						Being			attackTarget = entityManager.findNearestRaiderAnimalTarget(animal.getPosition());

						if (attackTarget != null)
						{
							animal.goAttack(attackTarget, 10f, this, MoveFlags.None);
						}
					}
					else
					{
						// Stops one unit inside the 40-unit radius so the next run takes the
						// attack branch.
						animal.goTo(structurePosition, AiRuleAnimalAttackSettlement.SettlementAproachDistance - 1f, this);
					}
					return	true;
				}
			}
			return	false;
		}

		public override void			onTarget(Being being)
		{
			Being		targetBeing = being.getTargetEntity() as Being;

			// Melee starts only while the being is active and its target is a Being; anything else
			// idles it.
			if (being != null && being.isActive() && targetBeing != null)
			{
				being.setState(BeingStateAttackingMelee.create(targetBeing));
			}
			else
			{
				being.setIdle(AnimationType.Count, 0f);
			}
		}
	}
}
