/*
 * Shows help topics inside an info panel: a title row, a scrollable description with optional
 * context text and entity or tree stats, link grids grouped by link group, and a row of history
 * buttons. createLayout(HelpTopic) is the single builder. onLink, onHistory and setTopic each
 * clear mMainLayout and add a fresh build for the chosen topic. mHistory is a back stack: onLink
 * pushes the topic being left, and onHistory cuts the list at the clicked entry. mTopic always
 * holds the topic of the latest build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class GuiHelpPanel : GuiInfoPanel
	{
		/// <summary>
		/// Starts as the main topic and is reassigned by every build, so onLink can push the topic
		/// being left onto the history.
		/// </summary>
		private HelpTopic mTopic;
		private GuiGridLayout mMainLayout;

		/// <summary>
		/// A typed ref only when the topic id is also an entity type id; otherwise an empty ref.
		/// The title icon tint depends on it.
		/// </summary>
		private EntityTypeRef<EntityType> mEntityType;
		/// <summary>
		/// Topics visited before the current one, oldest first. When navigation starts from the
		/// main topic, index 0 holds that main topic.
		/// </summary>
		private List<HelpTopic> mHistory = new List<HelpTopic>();

		/// <summary>
		/// When onLink finds this many entries, it removes index 1 before pushing, so onLink never
		/// grows the list past four.
		/// </summary>
		private const int MaxHistory = 4;
		/// <summary>
		/// Columns in each link grid, also used to size the scroll width.
		/// </summary>
		private const int LinkColumns = 4;

		public GuiHelpPanel()
		{
			mTopic = HelpManager.CurrentInstance.getMainTopic();
		}

		protected override GuiLayout createLayout()
		{
			// Created once and reused, so the navigation handlers can swap its content in place.
			// setTopic, onLink and onHistory use it directly, so this method must have run before
			// any of them.
			if (mMainLayout == null)
			{
				mMainLayout = new GuiGridLayout(-1, GuiFlags.None);
				mMainLayout.setMargin(0);
			}
			mMainLayout.clear();
			// Rebuilds from mTopic, so a refresh keeps the current topic instead of returning to
			// the main one.
			mMainLayout.add(createLayout(mTopic));

			return mMainLayout;
		}

		public override string getTitle()
		{
			return StringList.get("help");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Help);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelHelp;
		}

		public GuiLayout createLayout(HelpTopic helpTopic)
		{
			mTopic = helpTopic;

			if (EntityTypeManager.CurrentInstance.findById(mTopic.getId()) != null)
			{
				mEntityType = new EntityTypeRef<EntityType>(mTopic.getId());
			}
			else
			{
				mEntityType = new EntityTypeRef<EntityType>();
			}

			GuiGridLayout fullLayout = new GuiGridLayout(1, GuiFlags.None);
			fullLayout.setOuterMargin(0);

			// Width is four link widths minus one margin; height is 60% of the screen. Example:
			// with a VerySmall icon size of 16 and a margin of 8, the width is (16*8+16)*4-8 =
			// 568.
			Vector2 scrollSize = new Vector2(getLinkWidth() * LinkColumns - GuiConstants.getMargin() * 1, Screen.height * 0.6f);

			GuiGridLayout innnerScrollLayout = new GuiGridLayout(1, GuiFlags.None);
			innnerScrollLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
			innnerScrollLayout.setInnerMargin(GuiConstants.getMargin());

			string text = helpTopic.getDescription();
			// addMarkup ignores the topic and only runs the text through StringReplacer with the
			// Markup flag.
			text = addMarkup(text, helpTopic);
			GuiLabel descriptionLabel = new GuiLabel(text, GuiElementSize.Small, GuiFlags.AutoHeight, scrollSize.x);
			descriptionLabel.setSkinFont(SkinFont.Normal);
			descriptionLabel.setTextColor(GuiSettings.Instance.TextColor);
			// The font size is set midway between the Small and Medium sizes. The context label
			// below uses the same size.
			descriptionLabel.setFontSize((GuiConstants.getFontSize(GuiElementSize.Small) + GuiConstants.getFontSize(GuiElementSize.Medium)) / 2);
			innnerScrollLayout.add(descriptionLabel);

			String context = helpTopic.getContext();
			// Context is optional; when it is null, no italic label is added.
			if (context != null)
			{
				GuiLabel contextLabel = new GuiLabel(context, GuiElementSize.Small, GuiFlags.AutoHeight, scrollSize.x);
				contextLabel.setSkinFont(SkinFont.Italic);
				contextLabel.setTextColor(GuiSettings.Instance.TextColor);
				contextLabel.setFontSize((GuiConstants.getFontSize(GuiElementSize.Small) + GuiConstants.getFontSize(GuiElementSize.Medium)) / 2);
				innnerScrollLayout.add(contextLabel);
			}

			innnerScrollLayout.add(new GuiSpacing(1, 1));

			// Only entity-type topics get the cost, recurrent production, byproduct and stats
			// sections. Each builder returns null for types it does not handle, and addInfoLayout
			// skips those.
			EntityType entityType = EntityTypeManager.CurrentInstance.findById(helpTopic.getId());
			if (entityType != null)
			{
				addInfoLayout(innnerScrollLayout, createCostsLayout(entityType), StringList.get("help_cost"));
				addInfoLayout(innnerScrollLayout, createRecurentProductionLayout(entityType), StringList.get("help_recurrent_production"));
				addInfoLayout(innnerScrollLayout, createByproductsLayout(entityType), StringList.get("help_byproducts"));
				addInfoLayout(innnerScrollLayout, createStatsLayout(entityType), StringList.get("help_stats"));
			}

			// -1 means no tree prototype matches. Otherwise the primary and secondary produced
			// resources are merged into one production section.
			int treePrototypeIndex = TerrainManager.CurrentInstance.findTreePrototypeIndex(helpTopic.getId());
			if (treePrototypeIndex != -1)
			{
				TreePrototypeParameters treePrototype = TerrainManager.CurrentInstance.getTreePrototype(treePrototypeIndex);
				EntityAmounts amounts = new EntityAmounts(treePrototype.GameplayParameters.ProducedResources);
				string producedResourcesBottom = treePrototype.SecondaryGameplayParameters.ProducedResources;
				// An empty secondary resource string is skipped rather than parsed.
				if (producedResourcesBottom.Length > 0)
				{
					amounts.add(new EntityAmounts(producedResourcesBottom));
				}
				addInfoLayout(innnerScrollLayout, createCostsLayout(amounts), StringList.get("help_production"));
			}

			GuiScrollLayout scrollLayout = new GuiScrollLayout(innnerScrollLayout, scrollSize.y);

			GuiLayout linkLayout = createLinkLayout(helpTopic);
			// Links are built before sizing so their height can be taken from the scroll height.
			// More links make the scroll area shorter instead of the panel taller.
			scrollLayout.setHeight(scrollLayout.getSize().y - linkLayout.getSize().y);

			GuiGridLayout descriptionLayout = new GuiGridLayout(-1, GuiFlags.None);
			descriptionLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			descriptionLayout.setOuterMargin(GuiConstants.getMargin());
			descriptionLayout.add(scrollLayout);

			GuiGridLayout titleLayout = new GuiGridLayout(-1, GuiFlags.None);
			titleLayout.setOuterMargin(0);
			GuiElement iconLabel = new GuiLabel(helpTopic.getIcon(), GuiElementSize.Medium);
			// Icons are tinted with the text colour unless the entity is a ResourceType, whose
			// icons keep their own colours.
			if (!(mEntityType.Value is ResourceType))
			{
				iconLabel = new GuiModifier(iconLabel, GuiSettings.Instance.TextColor, ColorModifierType.ContentColor);
			}
			titleLayout.add(iconLabel);
			GuiLabel titleLabel = new GuiLabel(helpTopic.getTitle(), GuiElementSize.Large, GuiFlags.AutoSize);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			titleLayout.add(titleLabel);

			fullLayout.add(titleLayout);
			fullLayout.add(descriptionLayout);
			fullLayout.add(linkLayout);
			fullLayout.add(createHistoryLayout());

			return fullLayout;
		}

		/// <summary>
		/// Adds a titled section only when infoLayout is non-null and holds at least one element.
		/// </summary>
		private void addInfoLayout(GuiGridLayout innnerScrollLayout, GuiGridLayout infoLayout, String name)
		{
			if (infoLayout != null)
			{
				if (infoLayout.getElementCount() > 0)
				{
					GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
					layout.setMargin(0);
					layout.add(createLabel(name));
					layout.add(infoLayout);
					innnerScrollLayout.add(layout);
				}
			}
		}

		/// <summary>
		/// Picks the overload by runtime type. Returns null for null input or any type other than
		/// resource, structure or animal.
		/// </summary>
		private GuiGridLayout createStatsLayout(EntityType entityType)
		{
			if (entityType != null)
			{
				ResourceType resourceType = entityType as ResourceType;
				if (resourceType != null)
				{
					return createStatsLayout(resourceType);
				}

				StructureType structureType = entityType as StructureType;
				if (structureType != null)
				{
					return createStatsLayout(structureType);
				}

				AnimalType animalType = entityType as AnimalType;
				if (animalType != null)
				{
					return createStatsLayout(animalType);
				}
			}

			return null;
		}

		/// <summary>
		/// Only BuildableType provides costs; other types return null, so no cost section appears.
		/// </summary>
		private GuiGridLayout createCostsLayout(EntityType entityType)
		{
			BuildableType buildableType = entityType as BuildableType;
			if (buildableType != null)
			{
				return createCostsLayout(buildableType.getCosts());
			}

			return null;
		}

		private GuiGridLayout createRecurentProductionLayout(EntityType entityType)
		{
			AnimalType animalType = entityType as AnimalType;
			if (animalType != null)
			{
				return createCostsLayout(animalType.getRecurrentProduction());
			}

			return null;
		}

		private GuiGridLayout createByproductsLayout(EntityType entityType)
		{
			AnimalType animalType = entityType as AnimalType;
			if (animalType != null)
			{
				return createCostsLayout(animalType.getByproducts());
			}

			return null;
		}

		/// <summary>
		/// Stacks the attribute effects above the decay and use-count stats in one column, each
		/// only if non-empty. The result may be an empty grid, which addInfoLayout drops.
		/// </summary>
		private GuiGridLayout createStatsLayout(ResourceType resourceType)
		{
			GuiGridLayout effectsLayout = resourceType.getAttributesLayout();

			GuiGridLayout statsLayout = new GuiGridLayout(-1, GuiFlags.None);
			statsLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

			TimeValue decayTimeValue = resourceType.getDecayTimeValue();
			if (decayTimeValue.Value > 0)
			{
				// Converts the decay time into years with format "g". Example: a decay of 2.5
				// YearTime shows "2.5y".
				string value = (decayTimeValue.Value / GameplayConstants.YearTime).ToString("g");
				statsLayout.add(createStat(Icon.Decay, value + "y", StringList.get("tooltip_decay_time", value)));
			}

			int useCount = resourceType.getUseCount();
			if (useCount > 0)
			{
				statsLayout.add(createStat(Icon.Durability, useCount.ToString(), StringList.get("tooltip_use_count", useCount.ToString())));
			}

			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setOuterMargin(0);
			if (effectsLayout.getElementCount() > 0)
			{
				layout.add(effectsLayout);
			}
			if (statsLayout.getElementCount() > 0)
			{
				layout.add(statsLayout);
			}
			return layout;
		}

		private GuiGridLayout createStatsLayout(StructureType structureType)
		{
			GuiGridLayout statsLayout = new GuiGridLayout(-1, GuiFlags.None);
			statsLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

			float conditionDecayTime = structureType.getConditionDecayTime();
			if (conditionDecayTime > 0)
			{
				string value = (conditionDecayTime / GameplayConstants.YearTime).ToString("g");
				statsLayout.add(createStat(Icon.Repair, value + "y", StringList.get("tooltip_condition_decay_time", value)));
			}

			float durabilityFactor = structureType.getDurabilityFactor();
			// A factor of 1 or less adds no durability stat.
			if (durabilityFactor > 1)
			{
				statsLayout.add(createStat(Icon.Durability, durabilityFactor.ToString(), StringList.get("tooltip_durability", durabilityFactor.ToString())));
			}

			if (structureType.hasAnyFlag(EntityFlags.Fireplace))
			{
				statsLayout.add(createStat(Icon.Fireplace, " ", StringList.get("tooltip_fireplace")));
			}

			int prestige = structureType.getPrestige();
			if (prestige > 0)
			{
				statsLayout.add(createStat(Icon.Prestige, prestige.ToString(), StringList.get("tooltip_status_prestige", prestige.ToString())));
			}

			float moraleRestore = structureType.getMoraleRestore();
			if (moraleRestore > 0)
			{
				statsLayout.add(createStat(Icon.Morale, moraleRestore.ToString(), StringList.get("tooltip_status_morale", moraleRestore.ToString())));
			}

			// Capacity shows only for restplaces, and only when the human capacity is positive.
			if (structureType.hasAnyFlag(EntityFlags.Restplace))
			{
				int capacity = structureType.getCapacity(SlotType.Human);
				if (capacity > 0)
				{
					statsLayout.add(createStat(Icon.Humans, capacity.ToString(), StringList.get("tooltip_status_capacity", capacity.ToString())));
				}
			}

			return statsLayout;
		}

		private GuiGridLayout createStatsLayout(AnimalType animalType)
		{
			GuiGridLayout statsLayout = new GuiGridLayout(-1, GuiFlags.None);
			statsLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

			// Knowledge, retaliation and predator notes are limited to non-domestic animals.
			// Draught and shelter notes apply to every animal.
			if (!animalType.hasAnyFlag(EntityFlags.Domestic))
			{
				int knowledge = animalType.getKnowledge();
				if (knowledge > 0)
				{
					statsLayout.add(createStat(Icon.Techs, knowledge.ToString(), StringList.get("tooltip_knowledge_earned", knowledge.ToString())));
				}

				if (animalType.hasAnyFlag(EntityFlags.Retaliates))
				{
					statsLayout.add(createStat(GlobalResources.getContextIcon(ContextActionType.Hunt), " ", StringList.get("tooltip_retaliates")));
				}

				if (animalType.isPredator())
				{
					statsLayout.add(createStat(GlobalResources.getContextIcon(ContextActionType.Hunt), " ", StringList.get("tooltip_predator")));
				}
			}

			if (animalType.hasAnyFlag(EntityFlags.Draught))
			{
				statsLayout.add(createStat(GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport), " ", StringList.get("tooltip_draught")));
			}

			if (animalType.requiresShelter())
			{
				statsLayout.add(createStat(Icon.ShelteringAnimals, " ", StringList.get("tooltip_requires_shelter")));
			}

			return statsLayout;
		}

		/// <summary>
		/// Returns null for null or empty amounts so the section is dropped. Otherwise wraps a
		/// single GuiCostsLabel.
		/// </summary>
		private GuiGridLayout createCostsLayout(EntityAmounts amounts)
		{
			if (amounts != null)
			{
				if (amounts.getEntryCount() > 0)
				{
					GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
					layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
					layout.add(new GuiCostsLabel(amounts, false));
					return layout;
				}
			}

			return null;
		}

		private GuiElement createStat(Texture2D icon, string text, string tooltip)
		{
			GuiLabel label = new GuiLabel(icon, text, GuiElementSize.Small);
			label.setTooltip(tooltip);
			// Halves the width the label reports, so stat icons sit closer together.
			label.setWidth(label.getWidth() * 0.5f);
			return new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.Color);
		}

		private GuiElement createStat(Icon icon, string text, string tooltip)
		{
			return createStat(GlobalResources.getIcon(icon), text, tooltip);
		}

		private GuiElement createLabel(string text)
		{
			GuiLabel label = new GuiLabel(text, GuiElementSize.Medium, GuiFlags.AutoSize);
			label.setTextColor(GuiSettings.Instance.TextColorTitles);
			return label;
		}

		/// <summary>
		/// Each history button passes its list index to onHistory. With no history, a spacer one
		/// small icon tall still fills the row.
		/// </summary>
		private GuiLayout createHistoryLayout()
		{
			if (mHistory.Count > 0)
			{
				GuiGridLayout layout = new GuiGridLayout(6, GuiFlags.Background);
				layout.setMargin(0);

				for (int i = 0; i < mHistory.Count; ++i)
				{
					HelpTopic topic = mHistory[i];
					layout.add(createTopicLayout(topic, new VoidParameterCallback(onHistory), i));
				}

				return layout;
			}

			GuiGridLayout dummyLayout = new GuiGridLayout(6, GuiFlags.None);
			dummyLayout.setMargin(0);
			dummyLayout.add(new GuiSpacing(1, GuiConstants.getIconSize(GuiElementSize.Small)));
			return dummyLayout;
		}

		/// <summary>
		/// Each group gets an optional name label, then a link grid, then a margin spacer. Links
		/// are resolved by id; an unknown id throws and aborts the whole build.
		/// </summary>
		private GuiLayout createLinkLayout(HelpTopic helpTopic)
		{
			GuiGridLayout fullLayout = new GuiGridLayout(1, GuiFlags.None);
			fullLayout.setMargin(0);

			int linkGroupCount = helpTopic.getLinkGroupCount();
			for (int i = 0; i < linkGroupCount; ++i)
			{
				HelpLinkGroup linkGroup = helpTopic.getLinkGroup(i);
				int linkCount = linkGroup.getLinkCount();

				if (linkGroup.getName() != null)
				{
					GuiLabel label = new GuiLabel(linkGroup.getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
					label.setTextColor(GuiSettings.Instance.TextColor);
					fullLayout.add(label);
				}

				GuiGridLayout layout = new GuiGridLayout(LinkColumns, GuiFlags.None);
				layout.setMargin(0);

				for (int j = 0; j < linkCount; ++j)
				{
					string topicId = linkGroup.getLink(j);
					HelpTopic topic = HelpManager.CurrentInstance.findTopic(topicId);

					if (topic == null)
					{
						throw new Exception("Could not find help link: " + topicId);
					}

					// The topic id string is the callback parameter that onLink looks up.
					layout.add(createTopicLayout(topic, new VoidParameterCallback(onLink), topic.getId()));
				}

				fullLayout.add(layout);
				fullLayout.add(new GuiSpacing(1, GuiConstants.getMargin()));
			}

			return fullLayout;
		}

		private float getLinkWidth()
		{
			// Nine VerySmall icon sizes: one for the topic icon plus eight for the button, which
			// createTopicLayout sizes to eight times its height.
			return GuiConstants.getIconSize(GuiElementSize.VerySmall) * 8 + GuiConstants.getIconSize(GuiElementSize.VerySmall);
		}

		private GuiLayout createTopicLayout(HelpTopic topic, VoidParameterCallback callback, object parameter)
		{
			float cellMargin = GuiConstants.getMargin() * 0.25f;

			GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
			layout.setInnerMargin(0);
			layout.setOuterMargin(cellMargin);
			GuiImage image = new GuiImage(topic.getIcon(), GuiElementSize.VerySmall);
			layout.add(new GuiModifier(image, GuiSettings.Instance.IconColor, ColorModifierType.Color));

			GuiButton button = new GuiButton(topic.getTitle(), GuiElementSize.VerySmall, callback, parameter, 0, GuiFlags.SmallTexture);
			// Sets every link button to a fixed width regardless of title length.
			button.setWidth(button.getHeight() * 8);
			button.setBackground(GlobalResources.getUiImage(UiImage.HelpButton));
			button.setHoverBackground(GlobalResources.getUiImage(UiImage.HelpButtonHover));
			button.setActiveBackground(GlobalResources.getUiImage(UiImage.HelpButtonActive));
			layout.add(new GuiModifier(button, GuiSettings.Instance.TextColor, ColorModifierType.ContentColor));

			return layout;
		}

		/// <summary>
		/// Pushes the topic being left, then rebuilds. Example: with history [main,A,B,C] while
		/// showing E, clicking D removes A, giving [main,B,C,E], and D is shown.
		/// </summary>
		private void onLink(object parameter)
		{
			HelpTopic topic = HelpManager.CurrentInstance.findTopic((string)parameter);

			if (mHistory.Count >= MaxHistory)
			{
				// Note that main history item is never removed
				mHistory.RemoveAt(1);
			}
			mHistory.Add(mTopic);

			mMainLayout.clear();
			mMainLayout.add(createLayout(topic));
		}

		/// <summary>
		/// Shows the clicked entry and removes it and everything after it. Example: with
		/// [main,A,B], clicking A (index 1) shows A and leaves [main].
		/// </summary>
		private void onHistory(object tag)
		{
			int index = (int)tag;

			HelpTopic topic = mHistory[index];
			// Note that previous item is kept in case it still needs to be referenced for later back-button-clicks
			mHistory.RemoveRange(index, mHistory.Count - index);

			mMainLayout.clear();
			mMainLayout.add(createLayout(topic));
		}

		/// <summary>
		/// Jumps straight to a topic and resets the history. The main topic becomes the only back
		/// entry unless it is itself the target. An unknown id throws GameException.
		/// </summary>
		public void setTopic(string topicId)
		{
			HelpTopic topic = HelpManager.CurrentInstance.findTopic(topicId);
			if (topic == null)
			{
				throw new GameException("Could not find help topic: " + topicId);
			}

			mHistory.Clear();

			HelpTopic mainTopic = HelpManager.CurrentInstance.getMainTopic();
			if (topic != mainTopic)
			{
				mHistory.Add(mainTopic);
			}

			mMainLayout.clear();
			mMainLayout.add(createLayout(topic));
		}

		private string addMarkup(string text, HelpTopic topic)
		{
			return StringReplacer.replace(text, ReplacementFlags.Markup);
		}
	}
}
