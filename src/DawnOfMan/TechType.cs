/*
 * Describes a technology: its era, knowledge cost, and the tooltip and unlock panels shown for it.
 * load fills in a default cost from the era when the data gives none, and getKnowledgeRequired
 * scales that cost by the current tech cost multiplier. The panels list what the tech unlocks,
 * using lazily cached lookups of dependent entities, trees and domesticated animals. Help
 * grouping, trade value and the group icon are all derived from the era.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class TechType : EntityType
	{
		private State mState = new State();
		private const int BasKnowledgeCost = 5;
		private const int EraTechFactor = 200;
		
		private TreePrototypeParameters[] mDependentTrees;
		private EntityType[] mDependentEntities;
		private AnimalType[] mDomesticatedAnimals;

		/// <summary>
		/// Percent multipliers that load applies by era index.
		/// </summary>
		private static readonly int[] EraFactors = new int[]{ 100, 150, 150, 200, 200, 250 };

		public TechType()
		{
		}

		public override void load(string path)
		{
			base.load(path);
			Deserializer.deserializePath(path, mState);

			// Zero means unset, so a cost is derived in integer steps: base 5, doubled for era
			// techs, then scaled by the era's percent, e.g. an era tech at era index 1 goes 5, 10,
			// 15.
			if (mState.KnowledgeRequired == 0)
			{
				mState.KnowledgeRequired = BasKnowledgeCost;

				if (hasAnyFlag(EntityFlags.EraTech))
				{
					mState.KnowledgeRequired = mState.KnowledgeRequired * EraTechFactor / 100;
				}
				
				mState.KnowledgeRequired = mState.KnowledgeRequired * EraFactors[(int) mState.Era] / 100;
			}
		}

		public int getKnowledgeRequired()
		{
			// Rounds after scaling, so a stored 15 with multiplier 0.5 yields 8.
			return Mathf.RoundToInt(mState.KnowledgeRequired * KnowledgeManager.CurrentInstance.getTechCostMultiplier());
		}

		public Era getEra()
		{
			return mState.Era;
		}

		public override GuiLayout getTooltipRequirementsLayout()
		{
			var layout = base.getTooltipRequirementsLayout();

			
			// Needs the base layout to hold at least three elements; the inserts below can push
			// this label further down.
			layout.insert(3, GuiUtil.createRequirementLabel(GlobalResources.getIcon(Icon.Techs), StringList.get("knowledge") + " x" + getKnowledgeRequired()));

			if (hasAnyFlag(EntityFlags.EraTech))
			{
				layout.add(new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
				
				var eraTechLabel = new GuiLabel(StringList.get("era_tech", StringList.get("era_" + Util.camelCaseToLowerCase(getEra().ToString()))), GuiElementSize.Medium, GuiFlags.AutoSize);
				// Inserting at 1 and 2 moves the knowledge label from index 3 to 5.
				layout.insert(1, new GuiModifier(eraTechLabel, GuiSettings.Instance.TextColorBright));
				layout.insert(2, new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
			}

			if (!hasAnyFlag(EntityFlags.EraTech) && getEra() > Era.Paleolithic)
			{
				// Non-era techs after the Paleolithic show their era at index 3, ahead of the
				// knowledge label.
				layout.insert(3, GuiUtil.createRequirementLabel(StringList.get("era") + ": " + StringList.get("era_" + Util.camelCaseToLowerCase(getEra().ToString()))));
			}

			layout.add(new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
			addRequiredForSection(layout);
			
			return layout;
		}

		public override GuiLayout getUnlockLayout()
		{
			var layout = new GuiGridLayout(1, GuiFlags.None);
			
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.add(new GuiLabel(StringList.get("click_to_unlock"), GuiElementSize.Medium, GuiFlags.AutoSize));
			layout.add(new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
			// Reuses the full tooltip, including its required-for section.
			layout.addElements(getTooltipRequirementsLayout());
			
			return layout;
		}

		public override GuiLayout getUnlockedLayout()
		{
			var layout = new GuiGridLayout(1, GuiFlags.None);
			
			layout.setOuterMargin(GuiConstants.getMargin());
			var unlockedLabel = new GuiLabel(StringList.get("already_unlocked"), GuiElementSize.Medium, GuiFlags.AutoSize);
			unlockedLabel.setTextColor(GuiSettings.Instance.TextColorBright);
			layout.add(unlockedLabel);
			layout.add(new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
			layout.add(GuiUtil.createEntityLabel(this));
			layout.add(new GuiSpacing(1, GuiConstants.getMargin() * 0.5f));
			addRequiredForSection(layout);
			return layout;
		}

		private void addRequiredForSection(GuiLayout layout)
		{
			var requiredForLabel = new GuiLabel(StringList.get("required_for"), GuiElementSize.Small, GuiFlags.AutoSize);
			requiredForLabel.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(requiredForLabel);
			
			var requirementsEntities = getDependentEntities();
			foreach (var requirementEntity in requirementsEntities)
			{
				layout.add(GuiUtil.createRequirementLabel(requirementEntity));		
			}

			var requirementTrees = getDependentTrees();
			foreach (var requirementTree in requirementTrees)
			{
				layout.add(GuiUtil.createRequirementLabel(requirementTree.getIcon(), requirementTree.getLocalizedName(), false));		
			}

			var requirementAnimals = getDomesticatedAnimals();
			foreach (var requirementAnimal in requirementAnimals)
			{
				layout.add(GuiUtil.createRequirementLabel(requirementAnimal.getIcon(), requirementAnimal.getName(), false));
			}
		}
		
		private EntityType[] getDependentEntities()
		{
			// Computed once and cached for the object's lifetime.
			if (mDependentEntities == null)
			{
				mDependentEntities = EntityTypeManager.CurrentInstance.findDependentEntitites(this);

				List<EntityType> entities = new List<EntityType>();
				for (int i = 0; i < mDependentEntities.Length; ++i)
				{
					// Recipes are replaced by their output types and duplicates are dropped, so
					// the list names what gets made rather than the recipes.
					var recipe = mDependentEntities[i] as Recipe;
					if (recipe != null)
					{
						var recipeOutputs = recipe.getOutputs();
						for (int j = 0; j < recipeOutputs.getEntryCount(); ++j)
						{
							var entityType = recipeOutputs.getEntry(j).getEntityType();
							if (!entities.Contains(entityType))
							{
								entities.Add(entityType);
							}
						}
					}
					else
					{
						if (!entities.Contains(mDependentEntities[i]))
						{
							entities.Add(mDependentEntities[i]);
						}
					}
				}

				// The cache holds the flattened list, not the raw lookup result.
				mDependentEntities = entities.ToArray();
			}
			return mDependentEntities;
		}

		private TreePrototypeParameters[] getDependentTrees()
		{
			if (mDependentTrees == null)
			{
				mDependentTrees = TerrainManager.CurrentInstance.findDependentTrees(mId);
			}
			return mDependentTrees;
		}

		private AnimalType[] getDomesticatedAnimals()
		{
			if (mDomesticatedAnimals == null)
			{
				mDomesticatedAnimals = EntityTypeManager.CurrentInstance.findDomesticatedAnimals(this);
			}
			return mDomesticatedAnimals;
		}

		public override string getHelpGroup()
		{
			return "era_" + Util.camelCaseToLowerCase(getEra().ToString());
		}

		public override int getHelpGroupOrder()
		{
			return (int) getEra();
		}

		public override int getTradeValue()
		{
			var tradeValue = base.getTradeValue();
			if (tradeValue == 0 && !hasAnyFlag(EntityFlags.Untradeable))
			{
				// Tradeable techs without a set value get 50 plus 50 per era step: era index 0
				// gives 100, index 2 gives 200.
				return 50 + ((int) getEra() + 1) * 50;
			}
			return tradeValue;
		}

		public override Texture2D getHelpGroupIcon()
		{
			var eraTechType = EntityTypeManager.CurrentInstance.findEraTech(getEra());
			if (eraTechType != null)
			{
				return eraTechType.getIcon();
			}
			// Falls back to the composite tools icon when the era has no era tech.
			return EntityTypeConstants.CurrentInstance.getCompositeToolsType().getIcon();
		}

		class State
		{
			public Era Era = Era.Paleolithic;
			public int KnowledgeRequired = 0;
			public string ConfirmText = null;
		}
	}
}
