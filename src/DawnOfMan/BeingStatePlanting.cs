/*
 * Keeps a human planting a plant until it is fully planted, then places a tree at the plant's spot
 * and hands the human back to idle. Each tick drains morale and advances planting progress. The
 * human stops early if the plant disappears or nutrition, hydration or temperature becomes
 * critical. The plant reference is kept in the derived save state.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStatePlanting : BeingState
	{
		public BeingStatePlanting() => mSaveState.DerivedState = mPlantingSaveState;
		public static BeingStatePlanting create (Plant plant)
		{
			var beingState = new BeingStatePlanting();
			beingState.initState(plant);
			return beingState;
		}

		public void initState (Plant plant)
		{
			mPlantingSaveState.Plant = new EntityRef<Plant>(plant);
		}
		
		public override void onInit()
		{
			mBeing.setActiveProp(EntityTypeConstants.CurrentInstance.getPlantingProp(), null, null);
			mBeing.playAnimation(AnimationType.Planting, WrapMode.Loop);
		}
		
		public override void onFirstInit()
		{
			base.onFirstInit();
			mBeing.resetWanderTime();
		}
		
		public override void tick (float timeStep)
		{
			// Progress advances by timeStep / PlantingTime, so a full plant takes PlantingTime
			// seconds. Morale decays at a rate that totals MoralePlantingDecay over that same
			// time.
			var human = (Human) mBeing;
			human.getMorale().decay(timeStep * GameplayConstants.MoralePlantingDecay / GameplayConstants.PlantingTime);

			mPlantingSaveState.Time += timeStep;
		
			var plant = mPlantingSaveState.Plant.Value;

			if (plant != null)
			{
				// Returns true once planting completes. The tree gets the plant type's prototype
				// and a random rotation between 0 and 2π.
				if (plant.increasePlantingProgress(timeStep / GameplayConstants.PlantingTime))
				{				
					// Create tree
					var treeRef = TerrainManager.CurrentInstance.plantTree(plant.getPosition(), plant.getPlantType().getTreePrototypeIndex(), 0.0f, RandomGenerator.Instance.range(0.0f, 2.0f * Mathf.PI));
					plant.setPlanted(treeRef);
						
					// Find new job
					mBeing.setIdle(AnimationType.Count);
				}
				else
				{
					if (mBeing.getNutrition().isCritical() || mBeing.getHydration().isCritical() || mBeing.getTemperature().isCritical())
					{
						mBeing.setIdle(AnimationType.Count);
					}
				}
			}
			else
			{
				mBeing.setIdle(AnimationType.Count);
			}
		}
		
		public override PhysicalEntity getTargetEntity ()
		{
			return mPlantingSaveState.Plant.Value;
		}
		
		public override bool isPlanting ()
		{
			return true;
		}

		private class PlantingSaveState
		{
			public EntityRef<Plant> Plant;
			public float Time = 0.0f;
		}
		
		private PlantingSaveState mPlantingSaveState = new PlantingSaveState();
	}
}
