/*
 * Builds the limits info panel, where each Limit from LimitsManager appears as an icon beside a
 * selector of Limit.Options. The limits are grouped into categories. A limit that has an entity
 * type is placed by its flags or exact runtime type. A limit without one is placed by its
 * subcategory. Changing a selector writes the chosen index back into the Limit and refreshes the
 * tooltip on both the selector and the icon. populateLayout clears mMainLayout before rebuilding,
 * and a spacing element separates consecutive categories.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiLimitsPanel : GuiInfoPanel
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
			createCategory(EntityFlags.Food | EntityFlags.Drink, ResourceType.FoodSubCategories);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Clothing);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Material);
			mMainLayout.add(new GuiSpacing(1, 1));
			createSubCategories(EntityFlags.Tool, ResourceType.ToolSubCategories);
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.None, null, typeof(TransportType));
			mMainLayout.add(new GuiSpacing(1, 1));
			createCategory(EntityFlags.Domestic);
		}

		/// <summary>
		/// A limit's entity type matches if it has any of the given flags or if its runtime type
		/// equals the given type exactly, so subclasses do not match. A limit with no entity type
		/// matches if its subcategory is in subCategories. Because each category scans all limits,
		/// a type carrying several flags can appear in more than one box.
		/// </summary>
		private void createCategory(EntityFlags category, SubCategory[] subCategories = null, Type type = null)
		{
			GuiGridLayout layout = new GuiGridLayout(6, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(GuiConstants.getMargin());
			List<Limit> limits = LimitsManager.CurrentInstance.getLimits();
			foreach (Limit limit in limits)
			{
				EntityType entityType = limit.getEntityType();
				if (entityType != null)
				{
					// When type is null, GetType() never equals it, so only the flag test applies.
					if (entityType.hasAnyFlag(category) || entityType.GetType() == type)
					{
						layout.add(createResourceLimitLayout(limit));
					}
				}
				else if (subCategories != null && Array.IndexOf(subCategories, limit.getSubCategory()) != -1)
				{
					layout.add(createResourceLimitLayout(limit));
				}
			}
			// The transport box has no flag of its own, so its heading comes from the "transport"
			// string instead of getCategoryName.
			GuiLabel label = new GuiLabel(type == typeof(TransportType) ? StringList.get("transport") : GuiResourcesPanel.getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			label.setTextColor(GuiSettings.Instance.TextColor);
			mMainLayout.add(label);
			mMainLayout.add(layout);
		}

		/// <summary>
		/// Same matching as createCategory but without the runtime-type test; used for tools
		/// together with their subcategories.
		/// </summary>
		private void createSubCategories(EntityFlags category, SubCategory[] subCategories)
		{
			GuiGridLayout layout = new GuiGridLayout(6, GuiFlags.Background);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(GuiConstants.getMargin());
			List<Limit> limits = LimitsManager.CurrentInstance.getLimits();
			foreach (Limit limit in limits)
			{
				EntityType entityType = limit.getEntityType();
				if (entityType == null)
				{
					if (subCategories != null && Array.IndexOf(subCategories, limit.getSubCategory()) != -1)
					{
						layout.add(createResourceLimitLayout(limit));
					}
				}
				else if (entityType.hasAnyFlag(category))
				{
					layout.add(createResourceLimitLayout(limit));
				}
			}
			GuiLabel label = new GuiLabel(GuiResourcesPanel.getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			label.setTextColor(GuiSettings.Instance.TextColor);
			mMainLayout.add(label);
			mMainLayout.add(layout);
		}

		private void createCategories()
		{
		}

		/// <summary>
		/// Looks up the Limit for a resource type and builds the same icon-and-selector layout for
		/// it.
		/// </summary>
		public static GuiLayout createResourceLimitLayout(ResourceType resourceType)
		{
			return createResourceLimitLayout(LimitsManager.CurrentInstance.findLimit(resourceType));
		}

		public static GuiLayout createResourceLimitLayout(Limit limit)
		{
			string tooltip = limit.getTooltip();
			GuiGridLayout resourceLayout = new GuiGridLayout(2, GuiFlags.None);
			resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
			resourceLayout.setOuterMargin(0);
			GuiLabel iconLabel = new GuiLabel(limit.getIcon(), null, tooltip, GuiElementSize.Medium, GuiFlags.None);
			// The icon is left untinted only when the subcategory equals SubCategory.Count and the
			// entity type is a ResourceType; every other limit icon is tinted with IconColor.
			if (limit.getSubCategory() == SubCategory.Count && limit.getEntityType() is ResourceType)
			{
				resourceLayout.add(iconLabel);
			}
			else
			{
				resourceLayout.add(new GuiModifier(iconLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));
			}
			// The delegate captures this limit and iconLabel, so each selector updates only its
			// own limit and keeps both tooltips in step with the new value.
			GuiSelector resourceSelector = new GuiSelector(Limit.Options, limit.getValueOptionIndex(), GuiElementSize.Small, GuiFlags.CenterVertically, delegate(GuiSelector guiSelector, object tag, int value)
			{
				limit.setLimitIndex(value);
				string newTooltip = limit.getTooltip();
				guiSelector.setTooltip(newTooltip);
				iconLabel.setTooltip(newTooltip);
			}, null);
			// The width is tied to the selector's height, 3.5 times it, so it scales with the
			// element size.
			resourceSelector.setWidth(resourceSelector.getSize().y * 3.5f);
			resourceSelector.setTooltip(tooltip);
			resourceSelector.setSkinFont(SkinFont.Bold);
			resourceSelector.setTextColor(GuiSettings.Instance.TextColor);
			resourceSelector.setArrowColor(GuiSettings.Instance.TextColor);
			resourceLayout.add(resourceSelector);
			return resourceLayout;
		}

		public override string getTitle()
		{
			return StringList.get("limits");
		}

		public override string getHelpId()
		{
			return "resource_limits";
		}
		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.ResourceLimits);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelLimits;
		}
	}
}
