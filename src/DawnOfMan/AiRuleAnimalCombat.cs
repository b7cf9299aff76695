/*
 * Makes an animal react to its best attacker: it sprints into melee range when it can retaliate
 * and the attacker's target is worth defending, otherwise it sprints to an escape point 20 units
 * away.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class AiRuleAnimalCombat : AiRule
	{
		public AiRuleAnimalCombat()
		{
		}

		public override bool run(Being being)
		{
			Animal		animal	= (Animal)being;

			Being		attacker = animal.findBestAttacker(animal.getAnimalType());

			if (attacker != null)
			{
				// Null when the attacker targets something that is not an Animal, which makes it
				// not worth defending.
				Animal		targetAnimal = attacker.getTargetEntity() as Animal;

				if (animal.canRetaliate() && isTargetWorthDefending(animal, targetAnimal, attacker))
				{
					being.actionTo(attacker, being.getMeleeAttackRange(attacker), float.MaxValue, this, MoveFlags.Sprint);
				}
				else
				{
					animal.actionTo(AiRuleAnimalEscapeDanger.calculateEscapePosition(attacker.getPosition(), being.getPosition(), 20f), 1f, float.MaxValue, this, MoveFlags.Sprint);
				}
				return	true;
			}

			return	false;
		}

		/// <summary>
		/// On arrival it attacks only a target that is alive and not destroyed; otherwise it idles.
		/// </summary>
		public override void			onTarget(Being being)
		{
			Being		targetBeing = (Being)being.getTargetEntity();

			if (targetBeing != null && targetBeing.isAlive() && !targetBeing.isDestroyed())
			{
				being.setState(BeingStateAttackingMelee.create(targetBeing));
			}
			else
			{
				being.setIdle(AnimationType.Count, 0f);
			}
		}

		/// <summary>
		/// Worth defending: the animal itself, an animal referencing it, or one with the same
		/// reference when herd defence is on or the attacker is an animal; two animals without a
		/// reference count as sharing one.
		/// </summary>
		private bool			isTargetWorthDefending(Animal animal, Animal target, Being attacker)
		{
			if (target != null)
			{
				if (animal == target)
				{
					return	true;
				}
				else if (target.getReference() == animal)
				{
					return	true;
				}
				else if (GameModeManager.CurrentInstance.getCurrentGameMode().shouldDefendAnimalsInSameHerd())
				{
					if (target.getReference() == animal.getReference())
					{
						return	true;
					}
				}
				else if (attacker is Animal)
				{
					if (target.getReference() == animal.getReference())
					{
						return	true;
					}
				}
			}
			return	false;
		}
	}
}
