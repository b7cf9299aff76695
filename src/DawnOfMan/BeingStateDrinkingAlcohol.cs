/*
 * Destroys one carried alcoholic drink on first init, throwing if none is found. It then restores
 * morale at 1/60 per second and hydration at 1/30 per second while the standing drinking animation
 * loops. The state goes idle once morale.increase returns true or 0.5 morale has been recovered,
 * which takes 30 seconds.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateDrinkingAlcohol : BeingState
	{
		private Resource mDrinkableResource;
		public const float MoraleRecovered = 1.0f / 60.0f; // Cooldown of 1 point of morale
		public const float HydrationRecovered = 1.0f / 30.0f; // Cooldown of 1 point of hydration
		private DrinkingAlcoholSaveState mDrinkingAlcoholSaveState = new DrinkingAlcoholSaveState();
		
		public BeingStateDrinkingAlcohol() { mSaveState.DerivedState = mDrinkingAlcoholSaveState; }

		public static BeingStateDrinkingAlcohol create()
		{
			return new BeingStateDrinkingAlcohol();
		}

		public override void onFirstInit()
		{
			// The drink is destroyed at the start, so ending the state early still uses it up.
			Resource alcoholic = mBeing.findResource(EntityFlags.Alcoholic);
			if (alcoholic == null)
				throw new Exception("Could not find alcoholic drink");
			EntityManager.CurrentInstance.destroyPhysicalEntity(alcoholic);
		}

		public override void onInit()
		{
			mBeing.playAnimation(AnimationType.DrinkingStanding, WrapMode.Loop);
		}

		public override void tick(float timeStep)
		{
			Human human = (Human)mBeing;
			Stat morale = human.getMorale();
			
			float moraleDelta = MoraleRecovered * timeStep;
			mDrinkingAlcoholSaveState.MoraleRecovered += moraleDelta;
			human.getHydration().increase(HydrationRecovered * timeStep);
			if (morale.increase(moraleDelta) || mDrinkingAlcoholSaveState.MoraleRecovered > 0.5f)
				mBeing.setIdle(AnimationType.Count, 0.0f);
		}

		public override bool isRecovering() { return true; }

		private class DrinkingAlcoholSaveState
		{
			public float MoraleRecovered = 0.0f;
		}
	}
}
