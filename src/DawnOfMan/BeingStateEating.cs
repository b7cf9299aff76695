/*
 * Restores nutrition from either a dead animal or a food resource. initState accepts a null or
 * dead animal and resets the animal's decay time. onInit consumes the food once, tracked by the
 * saved Consumed flag, and turns the being toward the carcass. Each tick adds 1/30 per second to
 * nutrition; once nutrition.increase returns true or 0.5 has been recovered (15 seconds), a being
 * stored inside a structure is extracted and then goes idle.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateEating : BeingState
	{
		public const float NutritionIncrease = 1.0f / 30.0f; // Cooldown of 1 point of nutrition
		
		private EatingSaveState mEatingSaveState = new EatingSaveState();
		
		public BeingStateEating() { mSaveState.DerivedState = mEatingSaveState; }

		public static BeingStateEating create(Animal deadAnimal = null)
		{
			BeingStateEating beingState = new BeingStateEating();
			beingState.initState(deadAnimal);
			return beingState;
		}

		public static BeingStateEating create(Resource resource)
		{
			BeingStateEating beingState = new BeingStateEating();
			beingState.initState(resource);
			return beingState;
		}

		private void initState(Animal deadAnimal)
		{
			if (deadAnimal != null && !deadAnimal.isDead())
				throw new Exception("Animal: " + deadAnimal.getName() + " should be dead");
			if (deadAnimal != null)
			{
				mEatingSaveState.DeadAnimal = new EntityRef<Animal>(deadAnimal);
				deadAnimal.resetDecayTime();
			}
		}

		private void initState(Resource resource)
		{
			mEatingSaveState.Resource = new EntityRef<Resource>(resource);
		}

		public override void onInit()
		{
			// Inactive beings, such as one stored indoors by the cooking state, skip the animation
			// and prop.
			if (mBeing.isActive())
			{
				mBeing.playAnimation(AnimationType.Eating, WrapMode.Loop);
				Human human = mBeing as Human;
				if (human != null)
					human.setActiveProp(null);
			}
				
			if (!mEatingSaveState.Consumed)
			{
				consumeFood();
				mEatingSaveState.Consumed = true;
			}

			Animal animal = mEatingSaveState.DeadAnimal.Value;
			if (animal != null)
			{
				var dir = animal.getPosition() - mBeing.getPosition();
				// The being turns only when the carcass is more than about 0.32 units away
				// (squared distance 0.1), which avoids normalizing a near-zero vector.
				if (dir.sqrMagnitude > 0.1f)
					mBeing.setDirection(dir.normalized);
			}
		}

		public override void tick(float timeStep)
		{
			Stat nutrition = mBeing.getNutrition();
			
			float nutritionDelta = NutritionIncrease * timeStep;
			mEatingSaveState.NutritionRecovered += nutritionDelta;
			if (nutrition.increase(nutritionDelta) || mEatingSaveState.NutritionRecovered > 0.5f)
			{
				if (!mBeing.isActive())
				{
					Structure structure = mBeing.getParentStructure();
					if (structure == null)
						throw new GameException("Inactive being finished eating but has no parent structure: " + mBeing.ToString());
					structure.extractItem(mBeing);
				}
				mBeing.setIdle(AnimationType.Count, 0.0f);
			}
		}

		private void consumeFood()
		{
			Animal animal = mEatingSaveState.DeadAnimal.Value;
			if (animal != null)
			{
				ResourceType food = animal.extractResource();
				// Extracts resources until one carries the Food flag or the carcass is empty;
				// non-food items pulled along the way are removed without being spawned.
				while (food != null && !food.hasAnyFlag(EntityFlags.Food))
					food = animal.extractResource();
			}
			else
			{
				Resource resource = mEatingSaveState.Resource.Value;
				if (resource != null)
				{
					Human human = (Human)mBeing;
					// Eating raw food that has the RawEdible flag costs 0.2 morale; cooked food
					// does not.
					if (!resource.isCooked() && resource.hasAnyFlag(EntityFlags.RawEdible))
					{
						Stat morale = human.getMorale();
						morale.decay(0.20f);
					}
					EntityManager.CurrentInstance.destroyPhysicalEntity(resource);
				}
			}
		}

		public override bool isRecovering() { return true; }
		public override bool requiresActive() { return false; }

		private class EatingSaveState
		{
			public EntityRef<Animal> DeadAnimal;
			public EntityRef<Resource> Resource;
			public bool Consumed = false;
			public float NutritionRecovered = 0.0f;
		}
	}
}
