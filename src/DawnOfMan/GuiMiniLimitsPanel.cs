/*
 * Shows a small modal panel that lists the resource limits tied to what one structure type
 * produces, with a help button and a close button in the title row. The layout is built only when
 * the panel is shown while none exists. It gathers the limits for recipe outputs that are
 * resources, for produced transports and for the produced resource into one set. Closing or hiding
 * removes the panel, so the next show builds it again from current data.
 */
using System.Collections.Generic;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class GuiMiniLimitsPanel
	{
		private MeldeMex.GuiPanel mPanel;
		private StructureType mStructureType;

		public GuiMiniLimitsPanel(StructureType structureType)
		{
			mStructureType = structureType;
		}

		/// <summary>
		/// Showing when a panel already exists, or hiding when none exists, does nothing.
		/// </summary>
		public void setVisible(bool visible)
		{
			if(visible)
			{
				if(mPanel == null)
				{
					mPanel = GuiManager.Instance.createPanel(createLayout(), AlignmentFlags.None, GuiPanelFlags.Modal);	
					mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
					mPanel.setCloseButtonColor(GuiSettings.Instance.ButtonIconColor);
				}				
			}
			else
			{
				if(mPanel != null)
				{
					GuiManager.Instance.removePanel(mPanel);
					mPanel = null;
				}
			}
		}

		public bool isVisible()
		{
			return mPanel != null;
		}


		/// <summary>
		/// Stacks a title row above a two-column grid with one limit layout per collected limit.
		/// </summary>
		private GuiLayout createLayout()
		{
			var outer = new GuiGridLayout(-1);
			var inner = new GuiGridLayout(2);

			outer.setOuterMargin(0);

			var title = GuiUtil.createMenuTitle(StringList.get("limits"));
			outer.add(title);

			var titleButtons = new GuiGridLayout(-1, GuiFlags.AlignRight);
			titleButtons.setOuterMargin(0);

			var helpButton = new GuiButton(GlobalResources.getIcon(Icon.Help), StringList.get("help"), GuiElementSize.Small, onHelp);
			titleButtons.add(new GuiModifier(helpButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));	

			var closeButton = new GuiButton(GuiManager.Instance.getSkin().getTexture(SkinTexture.CloseWindow), null, GuiElementSize.Small, close, 0, GuiFlags.CancelSound);
			titleButtons.add(new GuiModifier(closeButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));	

			outer.add(titleButtons);


			inner.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			inner.setOuterMargin(GuiConstants.getMargin());
			inner.setInnerMargin(GuiConstants.getMargin());

			var recipeRefs = mStructureType.getRecipes();
			// A set, so a limit reached through several recipes, transports or the produced
			// resource gets only one row.
			var limitsHashSet = new HashSet<Limit>();
			if(recipeRefs != null)
			{
				foreach(var recipeRef in recipeRefs)
				{
					var recipeData = recipeRef.Value;
					var outputs = recipeData.getOutputs();
					for(int i = 0; i < outputs.getEntryCount(); ++i)
					{
						var entityType = outputs.getEntry(i).getEntityType();
						var resourceType = entityType as ResourceType;
						if(resourceType != null)
						{
							var limit = TransientSingleton<LimitsManager>.CurrentInstance.findLimit(resourceType);
							if(limit != null)
							{
								limitsHashSet.Add(limit);
							}
						}
					}
				}
			}

			var producedTransportRefs = mStructureType.getProducedTransports();
			if(producedTransportRefs != null)
			{
				foreach(var transportTypeRef in producedTransportRefs)
				{
					var limit = TransientSingleton<LimitsManager>.CurrentInstance.findLimit(transportTypeRef.Value);
					if(limit != null)
					{
						limitsHashSet.Add(limit);
					}
				}
			}

			var producedResource = mStructureType.getProducedResource();
			if(producedResource != null)
			{
				var limit = TransientSingleton<LimitsManager>.CurrentInstance.findLimit(producedResource.getResourceType());
				if(limit != null)
				{
					limitsHashSet.Add(limit);
				}
			}

			foreach(var limit in limitsHashSet)
			{
				inner.add(GuiLimitsPanel.createResourceLimitLayout(limit));
			}

			// Inserted after the title; this spacer is sized from the grid width minus the title
			// row's current width and one margin, so the buttons end near the right edge of the
			// limits grid.
			outer.insert(1, new GuiSpacing(inner.getWidth() - outer.getWidth() - GuiConstants.getMargin()));
			var layout = new GuiGridLayout(1);
			layout.add(outer);
			layout.add(inner);
			return layout;
		}

		private void onHelp()
		{
			TransientSingleton<GameGuiManager>.CurrentInstance.showHelpPanel("resource_limits");
		}

		/// <summary>
		/// Static handler whose tag is the Limit itself; the new value is stored as that limit's
		/// index.
		/// </summary>
		public static void onResourceLimitChanged(object tag, int newValue)
		{
			var limit = (Limit)tag;
			limit.setLimitIndex(newValue);
		}

		public void close()
		{
			if(mPanel != null) 
			{
				GuiManager.Instance.removePanel(mPanel);
				mPanel = null;
			}
		}
		
	}
}
