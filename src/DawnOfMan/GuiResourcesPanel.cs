/*
 * Builds the resources info panel, showing each resource type as an icon with a live count string
 * from an EntityCounter, grouped by category flag. update() rebuilds the whole layout on each
 * call, recreating every label and counter. Food and drink share one unsorted box. Clothing,
 * materials and tools are split into rows by subcategory, and rows with no matching resources are
 * dropped. getCategoryName is public and static, and GuiLimitsPanel uses it for its headings too.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;


namespace DawnOfMan
{
	public class GuiResourcesPanel : GuiInfoPanel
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
			createCategoryUnsorted(EntityFlags.Food | EntityFlags.Drink);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Clothing);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Material);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Tool);
		}

		/// <summary>
		/// Buckets all resource types into one list per SubCategory value, then emits one
		/// seven-column row per non-empty bucket. Resources therefore appear grouped in subcategory
		/// order.
		/// </summary>
		private void createCategory(EntityFlags category)
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(0);
			List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
			// SubCategory.Count serves as the number of buckets; each resource's subcategory value
			// must be below it or the indexing below throws.
			int subCategoryCount = (int)SubCategory.Count;
			List<ResourceType>[] resourceSubTypes = new List<ResourceType>[subCategoryCount];
			for (int subCategoryIndex = 0; subCategoryIndex < subCategoryCount; subCategoryIndex++)
			{
				resourceSubTypes[subCategoryIndex] = new List<ResourceType>();
			}
			// The foreach casts each EntityType in the list to ResourceType.
			foreach (ResourceType resourceType in resourceTypes)
			{
				resourceSubTypes[(int)resourceType.getSubCategory()].Add(resourceType);
			}
			for (int subCategoryIndex = 0; subCategoryIndex < subCategoryCount; subCategoryIndex++)
			{
				GuiGridLayout resourceLayout = new GuiGridLayout(7, GuiFlags.None);
				resourceLayout.setOuterMargin(0);
				resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
				foreach (ResourceType resourceType in resourceSubTypes[subCategoryIndex])
				{
					if (resourceType != null)
					{
						if (resourceType.hasAnyFlag(category))
						{
							EntityCounter entityCounter = new EntityCounter(resourceType);
							GuiLabel label = new GuiLabel(resourceType.getIcon(), entityCounter.getCountString, resourceType.getName(), GuiElementSize.Medium, GuiFlags.None);
							// The width is set to three times the height so the count text fits
							// beside the icon.
							label.setWidth(label.getHeight() * 3);
							resourceLayout.add(label);
						}
					}
				}
				if (resourceLayout.getElementCount() > 0)
				{
					layout.add(resourceLayout);
				}
			}
			GuiLabel categoryLabel = new GuiLabel(getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			categoryLabel.setTextColor(GuiSettings.Instance.TextColor);
            mMainLayout.add(categoryLabel);
            mMainLayout.add(layout);
		}

		/// <summary>
		/// Like createCategory, but every matching resource goes into a single seven-column grid in
		/// list order.
		/// </summary>
		private void createCategoryUnsorted(EntityFlags category)
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(0);
			List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
			GuiGridLayout resourceLayout = new GuiGridLayout(7, GuiFlags.None);
			resourceLayout.setOuterMargin(0);
			resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
			foreach (ResourceType resourceType in resourceTypes)
			{
				if (resourceType != null)
				{
					if (resourceType.hasAnyFlag(category))
					{
						EntityCounter entityCounter = new EntityCounter(resourceType);
						GuiLabel label = new GuiLabel(resourceType.getIcon(), entityCounter.getCountString, resourceType.getName(), GuiElementSize.Medium, GuiFlags.None);
						label.setWidth(label.getHeight() * 3);
						resourceLayout.add(label);
					}
				}
			}
			if (resourceLayout.getElementCount() > 0)
			{
				layout.add(resourceLayout);
			}
			GuiLabel categoryLabel = new GuiLabel(getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			categoryLabel.setTextColor(GuiSettings.Instance.TextColor);
            mMainLayout.add(categoryLabel);
            mMainLayout.add(layout);
		}

		public static string getCategoryName(EntityFlags category)
		{
			// Any category containing Food or Drink maps to the combined heading. Otherwise the
			// key is "category_" plus the flag name converted by Util.camelCaseToLowerCase.
			if ((category & EntityFlags.Food) != EntityFlags.None || (category & EntityFlags.Drink) != EntityFlags.None)
			{
				return StringList.get("category_food_and_drink");
			}
			return StringList.get("category_" + Util.camelCaseToLowerCase(category.ToString()));
		}

		/// <summary>
		/// Rebuilding on every update discards the previous labels and creates new ones.
		/// </summary>
		public override void update()
		{
			populateLayout();
		}

		public override string getTitle()
		{
			return StringList.get("resources");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Resources);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelResources;
		}
	}
}
