/*
 * Checks the settlement for one shortage at a time and posts a warning to the message log. `tick`
 * accumulates time while warnings are enabled. Each time the total passes 3.75 it runs
 * `checkAlert` on the next of 16 checks, wrapping back to the first. Each check reads counts from
 * the entity, task, season, knowledge and terrain managers and calls `showWarning`, which adds the
 * warning flag to the message. Only the enabled switch is serialized, so the timer and the cycle
 * index restart from zero whenever a manager is constructed.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan
{
	// Singleton that manages resource warnings/notification
	public class WarningManager : TransientSingleton<WarningManager>, SelfSerializable
	{
		/// <summary>
		/// Interval between two consecutive checks. A full pass over all 16 checks therefore takes
		/// a little over 60 units of accumulated time.
		/// </summary>
		private const float Time = 3.75f;
		private float mTime = 0.0f;	
		
		/// <summary>
		/// Must match the number of cases in `checkAlert`. A larger value would produce ticks that
		/// match no case and post nothing.
		/// </summary>
		private const int WarningCount = 16;
		private int mNext = 0;	// index of warning to check next
		
		/// <summary>
		/// Serialized state that persists whether warnings are shown.
		/// </summary>
		public class State
		{
			public bool Enabled = true;
		}
		private State mSaveState = new State();
		
		public WarningManager() {}
		
		public void tick(float timeStep)
		{	
			// While disabled, time does not accumulate, so checking resumes from the same point
			// once re-enabled.
			if(mSaveState.Enabled)
			{
				mTime += timeStep;
				if(mTime > WarningManager.Time)
				{
					checkAlert(mNext);	
					// Any overshoot past the interval is dropped rather than carried into the next
					// period.
					mTime = 0.0f;
					// Advances to the next check even when the current one posted nothing. Each
					// warning type therefore waits a full cycle before it is checked again.
					mNext = (mNext + 1) % WarningManager.WarningCount;
				}			
			}
		}
		
		private void checkAlert(int index)
		{
			EntityManager em = EntityManager.CurrentInstance;
			switch(index)
			{
			case 0:	// food
			{
				int residentCount = em.getResidentCount();
				if(residentCount > 0)	// any residents?
				{
					int foodCount = em.countEntitiesWithFlags<Resource>(EntityFlags.Cookable | EntityFlags.Edible);
					// Food items are counted with the cookable or edible flags combined in one
					// query.
					if(foodCount == 0)
					{
						showWarning(StringList.get("warning_no_food"), GlobalResources.getIcon(Icon.Food), "foods");
					}
					else if(foodCount * 4 < residentCount)	// each food item covers 4 residents
					{
						// Each item covers 4 residents. For example, 2 items for 10 residents
						// gives 8 < 10 and warns, while 3 items gives 12 and stays silent.
						showWarning(StringList.get("warning_low_food"), GlobalResources.getIcon(Icon.Food), "foods");
					}					
				}
				break;
			}
			case 1:	// storage
				if(em.getEntityCount<Structure>() > 0) // don't warn right at start
				{				
					// Checked only once at least one structure exists.
					if(!em.anyStorageSlots())
					{
						showWarning(StringList.get("warning_no_storage"), GlobalResources.getIcon(Icon.Storage), "resource_decay");
					}
				}
				break;
			case 2:	// tools
			{
				Resident r = em.findToolLessResident();
				if(r != null)
				{
					showWarning(StringList.get("warning_no_tools"), GlobalResources.getIcon(Icon.Tools), "category_tool");
				}				
				break;
			}
			case 3:	// warm outfit
				// At exactly 15 degrees neither the warm-outfit check nor the light-outfit check
				// fires.
				if(SeasonManager.CurrentInstance.getTemperature() < 15.0f)
				{
					EntityAmounts p = CraftQueue.calculatePredictedProduction();
					int warmOutfits = EntityManager.CurrentInstance.getResourceCount(ResourceAttribute.Warmth, 2);
					// Outfits the craft queue is predicted to produce count as already available,
					// so a shortfall being crafted does not warn.
					int finalWarmOutfits = warmOutfits + p.getResourceCount(ResourceAttribute.Warmth, 2);
					if(finalWarmOutfits < EntityManager.CurrentInstance.getResidentCount())
					{
						showWarning(StringList.get("warning_no_warm_outfits"), GlobalResources.getIcon(Icon.ClothingWarm), "clothing");
					}
				}
				break;
			case 4:	// light outfit
				// The light-outfit check also requires the Neolithic era or later.
				if((SeasonManager.CurrentInstance.getTemperature() > 15.0f)	// warm season
					&& (KnowledgeManager.CurrentInstance.getEra() >= Era.Neolithic))	// has light outfits in design
				{
					EntityAmounts p = CraftQueue.calculatePredictedProduction();
					int lightOutfits = EntityManager.CurrentInstance.getResourceCount(ResourceAttribute.Warmth, 1);
					int finalLightOutfits = lightOutfits + p.getResourceCount(ResourceAttribute.Warmth, 1);
					if(finalLightOutfits < EntityManager.CurrentInstance.getResidentCount())
					{
						showWarning(StringList.get("warning_no_light_outfits"), GlobalResources.getIcon(Icon.ClothingLight), "clothing");
					}
				}
				break;
			case 5:	// fuel
				if(SeasonManager.CurrentInstance.getTemperature() < 15.0f)	// cold season
				{
					if(!EntityManager.CurrentInstance.anyFuel())
					{
						showWarning(StringList.get("warning_no_fuel"), GlobalResources.getIcon(Icon.Fuel), "fuel");
					}
				}
				break;
			case 6:
				EntityType stablesType = EntityTypeConstants.CurrentInstance.getStablesType();
				// Warns when more animals seek shelter than the existing animal capacity can hold.
				if(em.getShelteringAnimalCount() > em.getAnimalCapacity())
				{
					showWarning(StringList.get("warning_no_stables"), stablesType.getIcon(), "farming");
				}
				break;
			case 7:	// fishing tools
				// Unlike most checks, this one has no precondition and warns whenever no
				// fishing-attribute resource exists.
				if(!em.anyResourcesWithAttibute(ResourceAttribute.Fishing))
				{
					showWarning(StringList.get("warning_no_fishing_tools"), GlobalResources.getCategoryIcon(SubCategory.Fishing), "category_tool");
				}
				break;
			case 8:	// harvesting tools
				if(KnowledgeManager.CurrentInstance.getEra() >= Era.Copper)	// can already harvest
				{
					List<Resource> tools = EntityManager.CurrentInstance.getAttributeResources(ResourceAttribute.Harvesting);
					if(tools == null || tools.Count == 0)
					{
						showWarning(StringList.get("warning_no_harvesting_tools"), GlobalResources.getCategoryIcon(SubCategory.Sickle), "category_tool");
					}
					else
					{
						int residentCount = em.getResidentCount();
						int plantCount = em.getPlantCount();
						// Both limits must be exceeded. For example, 2 tools with 12 residents and
						// 8 plants gives 10 < 12 but not 10 < 8, so no warning is posted.
						if(tools.Count * 5 < residentCount	// each tool can handle 5 residents
							&& tools.Count * 5 < plantCount)	// each tool can handle 5 plants
						{
							showWarning(StringList.get("warning_low_harvesting_tools"), GlobalResources.getCategoryIcon(SubCategory.Sickle), "category_tool");
						}		
					}
				}
				break;
			case 9:	// pick
				if(TaskManager.CurrentInstance.anyTask<TaskMine>()
					|| TaskManager.CurrentInstance.anyTask<TaskMineUnderground>())
				{
					// Pick shortage matters only while a surface or underground mining task
					// exists.
					if(!em.anyResourcesWithAttibute(ResourceAttribute.Mining))
					{
						showWarning(StringList.get("warning_no_picks"), GlobalResources.getCategoryIcon(SubCategory.Pick), "category_tool");
					}
				}
				break;
			case 10:	// flint
				// Flint is checked only up to the Copper era.
				if(KnowledgeManager.CurrentInstance.getEra() <= Era.Copper)
				{
					EntityType flintType = EntityTypeConstants.CurrentInstance.getFlintType();
					if(em.getEntityCount(flintType) == 0)
					{
						showWarning(StringList.get("warning_no_flint"), flintType.getIcon(), "flint", MessageFlags.ColoredTexture);
					}
				}
				break;
			case 11:	// straw
				if(TerrainManager.CurrentInstance.getSeasonDefinition().ReducedFauna)	// no pasture
				{
					EntityType strawType = EntityTypeConstants.CurrentInstance.getStrawType();
					// Straw is needed only in seasons with reduced fauna and only while animals
					// are sheltering. The water check below follows the same rule.
					if(em.getEntityCount(strawType) == 0 && em.getShelteringAnimalCount() > 0)
					{
						showWarning(StringList.get("warning_no_straw"), strawType.getIcon(), "farming", MessageFlags.ColoredTexture);
					}
				}
				break;
			case 12:	// knives
			{
				List<Resource> tools = EntityManager.CurrentInstance.getAttributeResources(ResourceAttribute.Butchering);
				if(tools == null || tools.Count == 0)
				{
					showWarning(StringList.get("warning_no_knives"), GlobalResources.getCategoryIcon(SubCategory.Knife), "category_tool");
				}
				else
				{
					int residentCount = em.getResidentCount();
					if(tools.Count * 5 < residentCount)	// each tool can handle 5 residents
					{
						showWarning(StringList.get("warning_low_knives"), GlobalResources.getCategoryIcon(SubCategory.Knife), "category_tool");
					}
				}
				break;
			}
			case 13:	// hunting tools
			{
				List<Resource> tools = EntityManager.CurrentInstance.getAttributeResources(ResourceAttribute.Hunting);
				if(tools == null || tools.Count == 0)
				{
					showWarning(StringList.get("warning_no_hunting_tools"), GlobalResources.getCategoryIcon(SubCategory.Spear), "category_tool");
				}
				else
				{
					int residentCount = em.getResidentCount();
					if(tools.Count * 5 < residentCount)	// each tool can handle 5 residents
					{
						showWarning(StringList.get("warning_low_hunting_tools"), GlobalResources.getCategoryIcon(SubCategory.Spear), "category_tool");
					}
				}
				break;
			}
			case 14:	// work load
				// Requires both a workload above 1.5 and more than 15 residents, so small villages
				// never get this warning.
				if(TaskManager.CurrentInstance.getWorkLoad() > 1.5f && em.getResidentCount() > 15)
				{
					showWarning(StringList.get("warning_high_workload"), GlobalResources.getIcon(Icon.Tasks), "workload");
				}
				break;
				
			case 15:	// water
			{
				TerrainManager tm = TerrainManager.CurrentInstance;
				if(tm.getSeasonDefinition().ReducedFauna)	// no pasture
				{
					EntityType waterType = EntityTypeConstants.CurrentInstance.getWaterType();
					if(em.getEntityCount(waterType) == 0 && em.getShelteringAnimalCount() > 0)
					{
						showWarning(StringList.get("warning_no_water"), waterType.getIcon(), "farming", MessageFlags.ColoredTexture);
					}
				}
				break;
			}
			}
		}
		
		private void showWarning(string text, Texture2D icon, string target, MessageFlags flags = MessageFlags.None)
		{
			// The warning flag is always set. Callers may add more flags, such as
			// `ColoredTexture`.
			MessageLog.CurrentInstance.add(text, icon, target, MessageFlags.Warning | flags);
		}
		
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}
		
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}		
		
		/// <summary>
		/// Stored in the save state, so the setting survives serialization.
		/// </summary>
		public void setEnabled(bool enabled)
		{
			mSaveState.Enabled = enabled;
		}
	}
}
