/*
 * Task that keeps a structure's animals supplied with food and water. getRequiredMaterials asks
 * for the gap between the structure's required and current food and water, with food as straw plus
 * grain for whatever the straw count cannot cover. getOptionalMaterials always offers two water
 * and two straw. Updates stop when the structure is gone or holds no animals, and the task is done
 * when the structure holds no domestic animals or both stocks meet their requirements. init must
 * run first so the three resource types are resolved.
 */
namespace DawnOfMan
{
	using UnityEngine;

	public class TaskKeepAnimals : TaskEntity
	{
		private ResourceType mWaterResourceType = null;
		private ResourceType mStrawResourceType = null;
		private ResourceType mGrainResourceType = null;

		public TaskKeepAnimals()
		{ }

		public override void init()
		{
			base.init();

			mWaterResourceType = EntityTypeConstants.CurrentInstance.getWaterType();
			mStrawResourceType = EntityTypeConstants.CurrentInstance.getStrawType();
			mGrainResourceType = EntityTypeConstants.CurrentInstance.getGrainType();
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.KeepAnimals);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.KeepAnimals);
		}

		public override EntityAmounts getRequiredMaterials()
		{
			EntityAmounts entityAmounts = new EntityAmounts();

			Structure structure = getStructure();
			int foodAmount = structure.getAnimalFood();
			int waterAmount = structure.getAnimalWater();

			// Start with matching the lowest first
			if (foodAmount < waterAmount)
			{
				addFood(entityAmounts, foodAmount);
				addWater(entityAmounts, waterAmount);
			}
			else
			{
				addWater(entityAmounts, waterAmount);
				addFood(entityAmounts, foodAmount);
			}

			return entityAmounts;
		}

		private void addFood(EntityAmounts amounts, int foodAmount)
		{
			int requiredFood = getStructure().getRequiredAnimalFood();
			// For example, required 10 and current 4 give a shortfall of 6, so 6 straw are added.
			// If the entity manager counts only 2 straw, 4 grain are added as well. A zero or
			// negative shortfall adds nothing.
			int foodToAdd = requiredFood - foodAmount;
			if (foodToAdd > 0)
			{
				amounts.add(mStrawResourceType, foodToAdd);
				int foodLeft = foodToAdd - EntityManager.CurrentInstance.getEntityCount(mStrawResourceType);
				if (foodLeft > 0)
				{
					amounts.add(mGrainResourceType, foodLeft);
				}
			}
		}

		private void addWater(EntityAmounts amounts, int waterAmount)
		{
			int requiredWater = getStructure().getRequiredAnimalWater();
			int waterToAdd = requiredWater - waterAmount;
			if (waterToAdd > 0)
				amounts.add(mWaterResourceType, waterToAdd);
		}

		public override bool update(float realTime, float gameTime)
		{
			Structure structure = getStructure();
			// A missing structure, or one that holds no animal entities, ends the update before
			// the base update runs.
			if (structure == null)
				return false;
			if (!structure.containsAny<AnimalType>())
				return false;

			return base.update(realTime, gameTime);
		}

		public override EntityAmounts getOptionalMaterials()
		{
			return new EntityAmounts(new EntityAmount(mWaterResourceType, 2), new EntityAmount(mStrawResourceType, 2));
		}

		public override bool isDone()
		{
			Structure structure = getStructure();
			if (structure != null)
			{
				if (!structure.containsAny(EntityFlags.Domestic))
					return true;

				return (structure.getAnimalWater() >= structure.getRequiredAnimalWater() && structure.getAnimalFood() >= structure.getRequiredAnimalFood());
			}
			// A null structure counts as done.
			return true;
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.KeepAnimals;
		}

		private Structure getStructure()
		{
			return (Structure)mEntitySaveState.Entity.Value;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.FeedAnimals;
		}

		public override int getMaxPerformers()
		{
			return 3;
		}

		public override bool isChildDoable()
		{
			return true;
		}
	}
}
