/*
 * Builds the knowledge-progress info panel: a column of titled boxes, each holding rows of an icon
 * plus a bar. Each bar gets its text and fill from callbacks. EntityProgress supplies these
 * callbacks for one entity type, reading the known count and next threshold from KnowledgeManager.
 * Private methods of the panel supply them for the three general counters: residents, raiders
 * killed and resident animals. populateLayout clears and refills mMainLayout, so createLayout must
 * assign mMainLayout before calling it. The category order in populateLayout is the order shown on
 * screen.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Wraps one physical entity type so that its progress text and fill can be handed to a bar as
	/// method callbacks.
	/// </summary>
	public class EntityProgress
	{
		private PhysicalEntityType mEntityType;

		public EntityProgress(PhysicalEntityType entityType)
		{
			mEntityType = entityType;
		}

		/// <summary>
		/// Fill fraction for the bar, from the known count and the next threshold. For example,
		/// count 3 with next threshold 5 gives 0.6. A next count of int.MaxValue is treated as
		/// maxed and shows a full bar.
		/// </summary>
		public float getProgress()
		{
			EntityAmounts entityAmounts = KnowledgeManager.CurrentInstance.getKnownEntities();
			int count = entityAmounts.getAmount(mEntityType);
			// The current count is passed in so the manager returns the threshold that follows it.
			int nextCount = KnowledgeManager.CurrentInstance.getNextCount(mEntityType, count);
			bool isMaxed = nextCount == int.MaxValue;
			// Clamp01 keeps the result in 0..1 even if the count has passed the threshold.
			return isMaxed ? 1f : Mathf.Clamp01((float)count / nextCount);
		}
		
		public string getText()
		{
			EntityAmounts entityAmounts = KnowledgeManager.CurrentInstance.getKnownEntities();
			int count = entityAmounts.getAmount(mEntityType);
			int nextCount = KnowledgeManager.CurrentInstance.getNextCount(mEntityType, count);
			return getText(mEntityType.getName(), count, nextCount, mEntityType.getKnowledge());
		}

		/// <summary>
		/// Formats "name: count", then "/next" unless next is int.MaxValue, then a second line with
		/// the knowledge multiplier when it is above 1. For example, ("Deer", 3, 5, 2) gives "Deer:
		/// 3/5", a newline, then the localized knowledge word and " x2".
		/// </summary>
		public static string getText(string name, int count, int nextCount, int knowledge)
		{
			string text = name + ": " + count;
			if (nextCount != int.MaxValue)
			{
				text += "/" + nextCount;
			}
			if (knowledge > 1)
			{
				text += "\n" + StringList.get("knowledge") + " x" + knowledge;
			}
			return text;
		}
	}

	/// <summary>
	/// Info panel listing progress toward knowledge thresholds, grouped by general counters, hunted
	/// animals, built structures and acquired resources.
	/// </summary>
	public class GuiKnowledgeProgressPanel : GuiInfoPanel
	{
		private GuiGridLayout mMainLayout;

		protected override GuiLayout createLayout()
		{
			mMainLayout = new GuiGridLayout(1, GuiFlags.None);
			mMainLayout.setOuterMargin(0);
			populateLayout();
			return mMainLayout;
		}

		public void populateLayout()
		{
			mMainLayout.clear();
			createGeneralCategory(StringList.get("progress_general"), GuiElementSize.Medium, 6);
			createCategory<AnimalType>(StringList.get("progress_hunted_animals"), GuiElementSize.Small, 8);
			createCategory<StructureType>(StringList.get("progress_built_structures"), GuiElementSize.Small, 8);
			createCategory<ResourceType>(StringList.get("progress_resources_acquired"), GuiElementSize.VerySmall, 10);
		}

		/// <summary>
		/// Builds the general box by hand because these counters are not per-type known-entity
		/// amounts. Each row is bound to a pair of this panel's callbacks instead of an
		/// EntityProgress.
		/// </summary>
		private void createGeneralCategory(string title, GuiElementSize elementSize, int columns)
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(0);

			GuiGridLayout entityLayout = new GuiGridLayout(columns, GuiFlags.None);
			entityLayout.setOuterMargin(0);
			entityLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
			entityLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.Humans), getPopulationTooltip, getPopulationProgress, elementSize));
			entityLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.Death), getRaiderTooltip, getRaiderProgress, elementSize));
			entityLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.DomesticAnimals), getResidentAnimalsTooltip, getResidentAnimalsProgress, elementSize));
			layout.add(entityLayout);

			// The title label is added before its box, so each heading sits above its grid.
			GuiLabel titleLabel = new GuiLabel(title, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			mMainLayout.add(titleLabel);
			mMainLayout.add(layout);
		}

		private string getPopulationTooltip()
		{
			int residentCount = EntityManager.CurrentInstance.getAliveResidentCount();
			int nextPopulationCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.PopulationCounts, residentCount);
			// The last argument goes through getText's knowledge rule. Here 3 adds an "x3" line,
			// the raider tooltip's 2 adds "x2", and the animals tooltip's 1 adds none.
			return EntityProgress.getText(StringList.get("tooltip_population"), residentCount, nextPopulationCount, 3);
		}

		private float getPopulationProgress()
		{
			int residentCount = EntityManager.CurrentInstance.getAliveResidentCount();
			int nextPopulationCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.PopulationCounts, residentCount);
			// Example: 4 residents with a next threshold of 10 gives 0.4. This ratio has no
			// int.MaxValue check or clamping, unlike EntityProgress.getProgress.
			return (float)residentCount / nextPopulationCount;
		}

		private string getRaiderTooltip()
		{
			int raiderCount = KnowledgeManager.CurrentInstance.getKilledRaiderCount();
			int nextRaiderCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.RaiderCounts, raiderCount);
			return EntityProgress.getText(StringList.get("raiders_killed"), raiderCount, nextRaiderCount, 2);
		}

		private float getRaiderProgress()
		{
			int raiderCount = KnowledgeManager.CurrentInstance.getKilledRaiderCount();
			int nextRaiderCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.RaiderCounts, raiderCount);
			return (float)raiderCount / nextRaiderCount;
		}

		private string getResidentAnimalsTooltip()
		{
			int residentAnimalCount = EntityManager.CurrentInstance.getResidentAnimalCount();
			int nextResidentAnimalCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.AnimalPopulationCounts, residentAnimalCount);
			return EntityProgress.getText(StringList.get("domestic_animals"), residentAnimalCount, nextResidentAnimalCount, 1);
		}

		private float getResidentAnimalsProgress()
		{
			int residentAnimalCount = EntityManager.CurrentInstance.getResidentAnimalCount();
			int nextResidentAnimalCount = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.AnimalPopulationCounts, residentAnimalCount);
			return (float)residentAnimalCount / nextResidentAnimalCount;
		}

		/// <summary>
		/// Lists every type of T that is a physical entity with knowledge above zero and without
		/// the Domestic flag. Animals are kept only if their environment is Land; non-animal types
		/// pass that test.
		/// </summary>
		private void createCategory<T>(string title, GuiElementSize elementSize, int columns)
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(0);
			List<EntityType> types = EntityTypeManager.CurrentInstance.getTypeEntities<T>();
			GuiGridLayout entityLayout = new GuiGridLayout(columns, GuiFlags.None);
			entityLayout.setOuterMargin(0);
			entityLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
			foreach (EntityType entityType in types)
			{
				PhysicalEntityType physicalEntityType = entityType as PhysicalEntityType;
				if (physicalEntityType != null && physicalEntityType.getKnowledge() > 0 && !physicalEntityType.hasAnyFlag(EntityFlags.Domestic))
				{
					AnimalType animalType = physicalEntityType as AnimalType;
					// A failed cast yields null, so structures and resources skip the environment
					// check.
					if (animalType == null || animalType.getEnvironmentType() == EnvironmentType.Land)
					{
						entityLayout.add(createEntityLayout(physicalEntityType, elementSize));
					}
				}
			}
			layout.add(entityLayout);
			GuiLabel titleLabel = new GuiLabel(title, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			mMainLayout.add(titleLabel);
			mMainLayout.add(layout);
		}

		/// <summary>
		/// A fresh EntityProgress per row keeps each bar bound to its own entity type.
		/// </summary>
		private GuiGridLayout createEntityLayout(PhysicalEntityType entityType, GuiElementSize elementSize)
		{
			EntityProgress entityProgress = new EntityProgress(entityType);
			return createEntityLayout(entityType.getIcon(), entityProgress.getText, entityProgress.getProgress, elementSize);
		}

		private GuiGridLayout createEntityLayout(Texture2D icon, StringCallback stringCallback, FloatCallback floatCallback, GuiElementSize elementSize)
		{
			GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
			layout.setOuterMargin(0);
			layout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
			GuiLabel iconLabel = new GuiLabel(icon, elementSize, GuiFlags.None);
			// The icon tooltip is evaluated once, here, while the bar receives the callback
			// itself.
			iconLabel.setTooltip(stringCallback());
			GuiBar bar = new GuiBar(stringCallback, floatCallback, elementSize, GuiFlags.FontBold | GuiFlags.CenterHorizontally);
			bar.setColor(GuiSettings.Instance.BarNeutral);
			layout.add(iconLabel);
			layout.add(bar);
			return layout;
		}

		public override string getTitle()
		{
			return StringList.get("knowledge_progress");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.KnowledgeProgress);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelKnowledgeProgress;
		}
	}
}
