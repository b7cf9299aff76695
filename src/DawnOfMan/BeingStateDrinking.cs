/*
 * Restores hydration while a being drinks. A human carrying a drink resource gets a water prop and
 * the standing animation; otherwise the plain drinking animation plays. Each tick adds 1/30 per
 * second for non-animals and 0.0111 for animals. The state goes idle when hydration.increase
 * returns true or, with a carried drink, once 0.75 has been recovered; end then destroys that
 * drink.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateDrinking : BeingState
	{
		private Resource mDrinkableResource;
		public const float HydrationIncrease = 1.0f / 30.0f; // Cooldown of 1 point of hydration
		public const float HydrationIncreaseAnimal = 0.0111f; // Cooldown of 1 point of hydration
		
		private DrinkingSaveState mDrinkingSaveState = new DrinkingSaveState();
		
		public BeingStateDrinking() { mSaveState.DerivedState = mDrinkingSaveState; }

		public static BeingStateDrinking create()
		{
			return new BeingStateDrinking();
		}

		public override void end()
		{
			if (mDrinkableResource != null && !mDrinkableResource.isDestroyed())
				EntityManager.CurrentInstance.destroyPhysicalEntity(mDrinkableResource);
		}

		public override void onInit()
		{
			mDrinkableResource = mBeing.findResource(EntityFlags.Drink);
			if (mDrinkableResource != null)
			{
				Human human = (Human)mBeing;
				human.setActiveProp(EntityTypeConstants.CurrentInstance.getWaterType());
				human.playAnimation(AnimationType.DrinkingStanding, WrapMode.Loop);
			}
			else
			{
				mBeing.playAnimation(AnimationType.Drinking, WrapMode.Loop);
			}
		}

		public override void tick(float timeStep)
		{
			Stat hydration = mBeing.getHydration();
			
			float hydrationDelta = (!(mBeing is Animal) ? HydrationIncrease : HydrationIncreaseAnimal) * timeStep;
			mDrinkingSaveState.HydrationRecovered += hydrationDelta;
			// Example: a human with a carried drink stops after 0.75 / (1/30) = 22.5 seconds,
			// unless increase returns true sooner.
			if (hydration.increase(hydrationDelta) || (mDrinkableResource != null && mDrinkingSaveState.HydrationRecovered > 0.75f))
			{
				mBeing.setIdle(AnimationType.Count, 0.0f);

				Human human = mBeing as Human;
				if (human != null)
					human.setAutoResourceProp();
			}
		}

		public override bool isRecovering() { return true; }

		private class DrinkingSaveState
		{
			public float HydrationRecovered = 0.0f;
		}
	}
}
