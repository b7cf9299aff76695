/*
 * Builds and keeps up to date a small configurable HUD panel that shows one chosen view at a time:
 * population and knowledge with temperature and season, resource counts (merged or grouped by
 * category), domestic animals, game speed, defense controls, or one of two charts. The chosen view
 * sits in a SaveState object, and that object is all that serialize and deserialize persist. init
 * builds the panel once through GuiManager, and refresh or tick later clear and refill the same
 * grid. A settings button switches to a selector view, whose buttons write the new view into
 * SaveState and ask GameGuiManager for a refresh. A panel given a parent is placed under that
 * parent and takes its visibility when rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class GuiQuickPanel : SelfSerializable 
    {
        /// <summary>
        /// Cached tooltip text written by updateStrings. Labels read it through
        /// getPopulationTooltip as a callback, but the population button copies the value once when
        /// it is built.
        /// </summary>
        private string mPopulationTooltip;
        private string mKnowledgeTooltip;
        private string mShelteredAnimalsTooltip;
        /// <summary>
        /// Stays null until the General view has been built; updateStrings skips the population
        /// tooltip and colour while it is null.
        /// </summary>
        private GuiModifier mPopulationModifier;
        /// <summary>
        /// Holds the only state that is saved and loaded; every rebuild reads the current view from
        /// here.
        /// </summary>
        private SaveState mSaveState = new SaveState();
        /// <summary>
        /// Panel this one is stacked beneath; null for a panel that positions itself only by
        /// alignment.
        /// </summary>
        private GuiQuickPanel mParent;
        private GuiPanel mPanel;
        private GuiGridLayout mMainLayout;
        private AlignmentFlags mAlignment;
        private Texture2D mHumanIcon;
        /// <summary>
        /// Indexed by (int)AlertLevel and filled by createAlertButton. onAlert walks every slot, so
        /// both alert buttons must have been created before it runs.
        /// </summary>
        private GuiButtonToggle[] mAlertButtons = new GuiButtonToggle[2];

        /// <summary>
        /// Wraps the current view so serializeCondensed and deserializeCondensed have a single
        /// object to write and read.
        /// </summary>
        private class SaveState
        {
            public QuickPanelLayout CurrentLayout;
        }

        /// <summary>
        /// Only stores settings; no panel exists until init is called.
        /// </summary>
        public GuiQuickPanel(AlignmentFlags alignmentFlags, GuiQuickPanel parent, QuickPanelLayout layout)
        {
            mParent = parent;
            mAlignment = alignmentFlags;
            mHumanIcon = GlobalResources.getIcon(Icon.Humans);
            mSaveState.CurrentLayout = layout;
        }

        /// <summary>
        /// Removes the panel from GuiManager and drops both references, so a later init would
        /// create a fresh panel and grid.
        /// </summary>
        public void destroy()
        {
            if (mPanel != null)
            {
                Singleton<GuiManager>.Instance.removePanel(mPanel);
            }

            mPanel = null;
            mMainLayout = null;
        }

        public void init()
        {
            refreshLayout();
        }

        /// <summary>
        /// The first call creates the grid and registers the panel; later calls clear and refill
        /// the same grid. The value Count means "no content": only the settings button is added.
        /// The alignment decides the button's side; Left with General gives [button, spacing,
        /// general view].
        /// </summary>
        private void refreshLayout()
        {
            Color32 buttonColor = GuiSettings.Instance.ButtonIconColor;
            if (mPanel == null)
            {
                mMainLayout = new GuiGridLayout(-1);
                mMainLayout.setOuterMargin(GuiConstants.getAdjustedSize(8f));
                mMainLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
                mPanel = Singleton<GuiManager>.Instance.createPanel(mMainLayout, "", mAlignment, GuiPanelFlags.None);
            }
            else
            {
                mMainLayout.clear();
            }

            // Shows Cancel while the selector is open and Settings otherwise, so the same button
            // both opens and closes the selector through showSelector.
            Texture2D icon = GlobalResources.getIcon(mSaveState.CurrentLayout == QuickPanelLayout.Selector ? Icon.Cancel : Icon.Settings);
            GuiButton customizeButton = new GuiButton(icon, "", GuiElementSize.VerySmall, showSelector, 0, GuiFlags.SmallTexture);

            if ((mAlignment & AlignmentFlags.Left) != 0)
            {
                mMainLayout.add(new GuiModifier(customizeButton, buttonColor, ColorModifierType.ContentColor));
                // The spacer goes in only when a content view will follow it, so a button on its
                // own has no trailing gap.
                if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
                {
                    mMainLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.25f));
                }
            }

            if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
            {
                mMainLayout.add(createCurrentLayout());
            }

            if ((mAlignment & AlignmentFlags.Right) != 0)
            {
                if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
                {
                    mMainLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.25f));
                }

                mMainLayout.add(new GuiModifier(customizeButton, buttonColor, ColorModifierType.ContentColor));
            }

            // Size is recomputed after the contents change, before the panel is positioned and its
            // background is chosen.
            mPanel.calculateSize();

            if (mParent != null)
            {
                // Places the panel half a margin below the parent's bottom edge. With parent y 10,
                // parent height 40 and margin 8 this gives 10 + 40 + 4 = 54. The parent must
                // already have its panel, because getPosition and getSize read it.
                mPanel.setY(mParent.getPosition().y + mParent.getSize().y + GuiConstants.getMargin() *
                            0.5f);
                mPanel.setVisible(mParent.isVisible());
            }

            setPanelOptions();
        }

        /// <summary>
        /// True only while the parent (if any) is visible and the current view comes before
        /// Selector in enum order, so Selector itself reports hidden. Child panels copy this value
        /// when they are rebuilt.
        /// </summary>
        private bool isVisible()
        {
            return (mParent == null || mParent.isVisible()) && (int)mSaveState.CurrentLayout < (int)QuickPanelLayout.Selector;
        }

        private int getOptionCount()
        {
            return 9;
        }

        /// <summary>
        /// Strings are updated first so that buttons which copy a tooltip when built, such as the
        /// population button, get current text.
        /// </summary>
        public void refresh()
        {
            updateStrings();
            refreshLayout();
        }

        /// <summary>
        /// Resource views are fully rebuilt on every tick because which resources have a nonzero
        /// count can change. Other views only refresh the cached strings, and their labels pull
        /// values through callbacks.
        /// </summary>
        public void tick()
        {
            switch (mSaveState.CurrentLayout)
            {
                case QuickPanelLayout.Resources:
                case QuickPanelLayout.GroupedResources:
                    refresh();
                    break;
            }

            updateStrings();
        }

        /// <summary>
        /// Population text and colour change only after the General view has created the modifier.
        /// With 12 residents and a capacity of 12, population &gt;= capacity holds, so the
        /// no-housing line is appended and the icon turns NegativeColor. The knowledge and
        /// sheltered-animal strings are rebuilt whatever the current view is.
        /// </summary>
        private void updateStrings()
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            if (mPopulationModifier != null)
            {
                int population = entityManager.getAliveResidentCount();
                int capacity = entityManager.getHumanCapacity();
                mPopulationTooltip = StringList.get("population", population.ToString(), capacity.ToString());
                bool noHousing = population >= capacity;
                if (noHousing)
                {
                    mPopulationTooltip += "\n" + StringList.get("tooltip_no_housing");
                }

                mPopulationModifier.setColor(noHousing ? GameGuiManager.NegativeColor : (Color)GuiSettings.Instance.IconColor);
            }

            mKnowledgeTooltip = StringList.get("knowledge") + ": " + TransientSingleton<KnowledgeManager>.CurrentInstance.getKnowledgeAmount();
            mShelteredAnimalsTooltip = calculateShelteredAnimalTooltip();
        }

        /// <summary>
        /// Produces two lines: the count of sheltering animals, then the animal capacity.
        /// </summary>
        private string calculateShelteredAnimalTooltip()
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            string tooltip = StringList.get("tooltip_sheltering_animals") + ": " +
                             entityManager.getShelteringAnimalCount() + "\n";

            tooltip += StringList.get("tooltip_animal_capacity") + ": " + entityManager.getAnimalCapacity();
            return tooltip;
        }

        private string getShelteredAnimalsTooltip()
        {
            return mShelteredAnimalsTooltip;
        }

        /// <summary>
        /// Both chart views share one builder and differ only by tracked-variable index (0 or 1).
        /// Any value not listed falls back to an empty one-column grid.
        /// </summary>
        private GuiElement createCurrentLayout()
        {
            switch (mSaveState.CurrentLayout)
            {
                case QuickPanelLayout.General:
                    return createGeneralLayout();
                case QuickPanelLayout.Resources:
                    return createResourceLayout(true);
                case QuickPanelLayout.GroupedResources:
                    return createResourceLayout(false);
                case QuickPanelLayout.Animals:
                    return createAnimalsLayout();
                case QuickPanelLayout.Speed:
                    return createSpeedLayout();
                case QuickPanelLayout.Defense:
                    return createDefenseLayout();
                case QuickPanelLayout.FoodChart:
                    return createChartsLayout(0);
                case QuickPanelLayout.StrawChart:
                    return createChartsLayout(1);
                case QuickPanelLayout.Selector:
                    return createSelectorLayout();
                default:
                    return new GuiGridLayout(1);
            }
        }

        /// <summary>
        /// Icons for the selector buttons. The straw chart takes its icon from the straw entity
        /// type instead of the global icon set; any other value gets the Cancel icon.
        /// </summary>
        private Texture2D getIcon(QuickPanelLayout layout)
        {
            switch (layout)
            {
                case QuickPanelLayout.General:
                    return GlobalResources.getIcon(Icon.Humans);
                case QuickPanelLayout.Resources:
                    return GlobalResources.getIcon(Icon.Resources);
                case QuickPanelLayout.GroupedResources:
                    return GlobalResources.getIcon(Icon.GroupedResources);
                case QuickPanelLayout.Animals:
                    return GlobalResources.getIcon(Icon.DomesticAnimals);
                case QuickPanelLayout.Speed:
                    return GlobalResources.getIcon(Icon.Speed);
                case QuickPanelLayout.Defense:
                    return GlobalResources.getIcon(Icon.Defense);
                case QuickPanelLayout.FoodChart:
                    return GlobalResources.getIcon(Icon.Food);
                case QuickPanelLayout.StrawChart:
                    return TransientSingleton<EntityTypeConstants>.CurrentInstance.getStrawType().getIcon();
                default:
                    return GlobalResources.getIcon(Icon.Cancel);
            }
        }

        /// <summary>
        /// General and Animals share a horizontal mosaic background image; every other view uses
        /// the skin's small box texture as a mosaic.
        /// </summary>
        private void setPanelOptions()
        {
            switch (mSaveState.CurrentLayout)
            {
                case QuickPanelLayout.General:
                case QuickPanelLayout.Animals:
                    mPanel.setBackgroundType(BackgroundType.HorizontalMosaic);
                    mPanel.setBackground(GlobalResources.getUiImage(UiImage.BoxQuickPanelGeneral));
                    break;
                default:
                    mPanel.setBackgroundType(BackgroundType.Mosaic);
                    mPanel.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.BoxPanelSmall));
                    break;
            }
        }

        /// <summary>
        /// Adds one button for each view value below Selector, in enum order. The tooltip key is
        /// "quick_panel_" followed by the enum name passed through Util.camelCaseToLowerCase, and
        /// each button passes its own view to onPanelSelected.
        /// </summary>
        public GuiGridLayout createSelectorLayout()
        {
            GuiGridLayout layout = new GuiGridLayout(-1);
            layout.setOuterMargin(0);

            for (int index = 0; index < (int)QuickPanelLayout.Selector; index++)
            {
                QuickPanelLayout panelLayout = (QuickPanelLayout)index;
                string tooltip = StringList.get("quick_panel_" + Util.camelCaseToLowerCase(panelLayout.ToString()));
                GuiButton button = new GuiButton(getIcon(panelLayout), tooltip,
                                                 GuiElementSize.Small, onPanelSelected, panelLayout);
                GuiElement element = button;

                // The last icon keeps its own colors
                if (index != (int)QuickPanelLayout.Selector - 1)
                {
                    element = new GuiModifier(button, GuiSettings.Instance.ButtonIconColor,
                                              ColorModifierType.ContentColor);
                }

                layout.add(element);
            }

            return layout;
        }

        /// <summary>
        /// Stores the chosen view but does not rebuild here; the panel changes once GameGuiManager
        /// runs the requested refresh.
        /// </summary>
        private void onPanelSelected(object parameter)
        {
            mSaveState.CurrentLayout = (QuickPanelLayout)parameter;
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
        }

        /// <summary>
        /// Count leaves only the settings button once the refresh runs.
        /// </summary>
        private void onPanelSelectionCancelled()
        {
            mSaveState.CurrentLayout = QuickPanelLayout.Count;
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
        }

        /// <summary>
        /// The population button gets its tooltip as a fixed string, while the count label takes
        /// getPopulationTooltip as a callback and stays current. The knowledge pair is added only
        /// when knowledge is enabled, then temperature and season rows with bars that read
        /// SeasonManager through callbacks.
        /// </summary>
        private GuiLayout createGeneralLayout()
        {
            Color32 iconColor = GuiSettings.Instance.IconColor;
            GuiGridLayout generalLayout = new GuiGridLayout();
            SeasonManager seasonManager = TransientSingleton<SeasonManager>.CurrentInstance;
            generalLayout.setOuterMargin(0);
            generalLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
            GuiButton populationButton = new GuiButton(mHumanIcon, getPopulationTooltip(),
                GuiElementSize.VerySmall, onPopulationClick, flags: GuiFlags.SoundClick | GuiFlags.NoPanel);
            // Kept in a field so updateStrings can recolour the population icon later.
            mPopulationModifier = new GuiModifier(populationButton, GuiSettings.Instance.IconColor, ColorModifierType.Color);
            generalLayout.add(mPopulationModifier);
            // The label reads its text through the counter each time, so the resident count
            // updates without rebuilding.
            CallbackCounter residentCountCounter = new CallbackCounter(TransientSingleton<EntityManager>.CurrentInstance.getAliveResidentCount);
            GuiLabel populationCountLabel = new GuiLabel(null, residentCountCounter.getCountString, getPopulationTooltip,
                GuiElementSize.Small, GuiFlags.CenterVertically);
            // Fixed to a small icon's width; with wrapping off and overflow clipping, longer
            // numbers are drawn past that width instead of being wrapped.
            populationCountLabel.setWidth(GuiConstants.getIconSize(GuiElementSize.Small));

            populationCountLabel.setWordWrap(false);
            populationCountLabel.setTextClipping(TextClipping.Overflow);
            generalLayout.add(populationCountLabel);

            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
            {
                string knowledgeTooltip = getKnowledgeTooltip();
                GuiButton knowledgeButton = new GuiButton(GlobalResources.getIcon(Icon.Techs), knowledgeTooltip,
                    GuiElementSize.VerySmall, onKnowledgeClick, flags: GuiFlags.SoundClick | GuiFlags.NoPanel);
                Color knowledgeColor = iconColor;
                // When a tech can be unlocked, the tooltip gains an extra line and the icon
                // switches from the normal icon colour to white.
                if (TransientSingleton<KnowledgeManager>.CurrentInstance.anyTechsUnlockable())
                {
                    knowledgeButton.setTooltip(knowledgeTooltip + "\n" + StringList.get("tooltip_techs_unlockable"));
                    knowledgeColor = Constants.ColorWhite;
                }

                GuiModifier knowledgeModifier = new GuiModifier(knowledgeButton, knowledgeColor, ColorModifierType.Color);
                GuiElement element = knowledgeModifier;
                // A research marker wraps the knowledge element in a GuiMarker; onKnowledgeClick
                // also lets this marker override the Management lock.
                if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research))
                {
                    element = new GuiMarker(element);
                }

                generalLayout.add(element);
                CallbackCounter knowledgeCounter = new CallbackCounter(TransientSingleton<KnowledgeManager>.CurrentInstance.getKnowledgeAmount);
                GuiLabel knowledgeLabel = new GuiLabel(null, knowledgeCounter.getCountString, getKnowledgeTooltip,
                    GuiElementSize.Small, GuiFlags.CenterVertically);
                knowledgeLabel.setWidth(GuiConstants.getIconSize(GuiElementSize.Small));
                generalLayout.add(knowledgeLabel);
            }

            // The temperature icon label and the bar both read SeasonManager callbacks for text,
            // ratio and colour.
            GuiGridLayout temperatureLayout = new GuiGridLayout(-1, GuiFlags.CenterVertically);
            temperatureLayout.setMargin(0);
            temperatureLayout.add(new GuiModifier(
                new GuiLabel(GlobalResources.getIcon(Icon.EnvironmentTemperature), null,
                    seasonManager.getTemperatureString), iconColor, ColorModifierType.Color));
            temperatureLayout.add(new GuiBar(seasonManager.getTemperatureString, seasonManager.getTemperatureRatio,
                                seasonManager.getTemperatureColor, GuiElementSize.VerySmall, GuiFlags.SoundClick | GuiFlags.AnnounceChanges));
            generalLayout.add(temperatureLayout);
            generalLayout.add(new GuiSpacing(GuiConstants.getMargin(), 1f));
            GuiGridLayout seasonLayout = new GuiGridLayout(-1, GuiFlags.CenterVertically);

            seasonLayout.setMargin(0);
            seasonLayout.add(
                new GuiModifier(new GuiLabel(SeasonManager.getSeasonIcon(seasonManager.getSeasonId()), null,
                    seasonManager.getSeasonName), iconColor, ColorModifierType.Color));
            // The season bar always uses the neutral bar colour through getSeasonColor, while its
            // text and fill come from SeasonManager.
            GuiBar seasonBar = new GuiBar(seasonManager.getSeasonName, seasonManager.getSeasonProgress,
                                 getSeasonColor, GuiElementSize.VerySmall, GuiFlags.SoundClick | GuiFlags.AnnounceChanges);
            seasonLayout.add(seasonBar);
            generalLayout.add(seasonLayout);
            generalLayout.add(new GuiSpacing(1));
            // Runs after mPopulationModifier has been assigned, so the new icon gets its
            // no-housing colour at once.
            updateStrings();
            return generalLayout;
        }

        /// <summary>
        /// Ignored while the Management lock flag is set.
        /// </summary>
        private void onPopulationClick()
        {
            if (!TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Management))
            {
                TransientSingleton<GameGuiManager>.CurrentInstance.openPanel(GameAction.OpenPanelStats);
            }
        }

        /// <summary>
        /// Opens the tech panel unless Management is locked; a pending research marker opens it
        /// even while locked.
        /// </summary>
        private void onKnowledgeClick()
        {
            if (!TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Management) ||
                TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research))
            {
                TransientSingleton<GameGuiManager>.CurrentInstance.openPanel(GameAction.OpenPanelTechs);
            }
        }

        /// <summary>
        /// The pause button appears only when the game mode allows pausing. Each speed button
        /// passes its multiplier (1, 2, 4 or 8) to GameGuiManager.onTimeScale, and its tooltip adds
        /// the action's shortcut text to the name.
        /// </summary>
        private GuiLayout createSpeedLayout()
        {
            GuiGridLayout speedLayout = new GuiGridLayout();
            speedLayout.setOuterMargin(0);
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
            {
                speedLayout.add(createPauseButton());
            }

            speedLayout.add(createTimeScaleButton(Icon.Timescale1,
                StringList.get("timescale1") + " " + GameUtil.createShortcutText(GameAction.Timescale1), 1));
            speedLayout.add(createTimeScaleButton(Icon.Timescale2,
                StringList.get("timescale2") + " " + GameUtil.createShortcutText(GameAction.Timescale2), 2));
            speedLayout.add(createTimeScaleButton(Icon.Timescale4,
                StringList.get("timescale4") + " " + GameUtil.createShortcutText(GameAction.Timescale4), 4));
            speedLayout.add(createTimeScaleButton(Icon.Timescale8,
                StringList.get("timescale8") + " " + GameUtil.createShortcutText(GameAction.Timescale8), 8));
            return speedLayout;
        }

        private GuiElement createPauseButton()
        {
            GuiButton pauseButton = new GuiButton(GlobalResources.getIcon(Icon.Timescale0),
                StringList.get("pause") + " " + GameUtil.createShortcutText(GameAction.Pause), GuiElementSize.Small,
                TransientSingleton<GameGuiManager>.CurrentInstance.togglePause);
            return new GuiModifier(pauseButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        /// <summary>
        /// The timescale goes in as the button's parameter and is given back to onTimeScale on
        /// click.
        /// </summary>
        private GuiElement createTimeScaleButton(Icon icon, string name, float timescale)
        {
            GuiButton timescaleButton = new GuiButton(GlobalResources.getIcon(icon), name, GuiElementSize.Small, TransientSingleton<GameGuiManager>.CurrentInstance.onTimeScale,
                                                      timescale);
            return new GuiModifier(timescaleButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        private Color getSeasonColor()
        {
            return GuiSettings.Instance.BarNeutral;
        }

        /// <summary>
        /// Builds one grid per category, then either merges them (mergeItems true) or stacks them
        /// with each category on its own rows. In merged mode, counts 5 + 3 + 2 + 1 = 11 give
        /// min(11, 8) = 8 columns, so a row of 8 and a row of 3. In grouped mode the widest
        /// category sets the columns: food 5 and material 3 give 5 columns.
        /// </summary>
        private GuiGridLayout createResourceLayout(bool mergeItems)
        {
            float outerMargin = 0f;
            float innerMargin = GuiConstants.getMargin() * 0.334f;
            // Food and drink share one group, with food sub-categories shown as totals; materials
            // and clothing have no sub-categories.
            GuiGridLayout foodLayout = createResourceLayout(EntityFlags.Food | EntityFlags.Drink, ResourceType.FoodSubCategories);
            GuiGridLayout materialLayout = createResourceLayout(EntityFlags.Material, null);
            GuiGridLayout toolLayout = createResourceLayout(EntityFlags.Tool, ResourceType.ToolSubCategories);
            GuiGridLayout clothingLayout = createResourceLayout(EntityFlags.Clothing, null);
            if (mergeItems)
            {
                int total = foodLayout.getElementCount() + materialLayout.getElementCount() + toolLayout.getElementCount() +
                            clothingLayout.getElementCount();
                int elementsPerRow  = Mathf.Min(total, 8);
                GuiGridLayout allLayout = new GuiGridLayout(elementsPerRow);
                allLayout.setOuterMargin(outerMargin);
                allLayout.setInnerMargin(innerMargin);
                allLayout.addElements(foodLayout);
                allLayout.addElements(materialLayout);
                allLayout.addElements(toolLayout);
                allLayout.addElements(clothingLayout);
                return allLayout;
            }
            else
            {
                // The widest group sets the shared column count, capped at 8, so groups wider than
                // 8 wrap onto further rows.
                int count = Mathf.Max(foodLayout.getElementCount(), materialLayout.getElementCount(), toolLayout.getElementCount(), clothingLayout.getElementCount());
                int elementsPerRow = Mathf.Min(count, 8);
                GuiGridLayout layout = new GuiGridLayout(elementsPerRow);
                layout.setOuterMargin(outerMargin);
                layout.setInnerMargin(innerMargin);
                if (elementsPerRow == 0)
                {
                    return layout;
                }

                layout.addElements(foodLayout);
                // Pads each group to the end of its row so the next group starts on a fresh row.
                // When a group's count is an exact multiple of elementsPerRow the modulo is 0 and
                // a full row of blanks is added; for example 8 items with 8 columns gives 8 - 0 =
                // 8 spacers. If every group is empty, the empty grid is returned before any
                // padding.
                addBlanks(layout, elementsPerRow - foodLayout.getElementCount() % elementsPerRow);
                layout.addElements(materialLayout);
                addBlanks(layout, elementsPerRow - materialLayout.getElementCount() % elementsPerRow);
                layout.addElements(toolLayout);
                addBlanks(layout, elementsPerRow - toolLayout.getElementCount() % elementsPerRow);
                layout.addElements(clothingLayout);
                addBlanks(layout, elementsPerRow - clothingLayout.getElementCount() % elementsPerRow);
                return layout;
            }
        }

        /// <summary>
        /// A count of zero or less adds nothing.
        /// </summary>
        private void addBlanks(GuiLayout layout, int count)
        {
            for (int index = 0; index < count; index++)
            {
                layout.add(new GuiSpacing(1, 1));
            }
        }

        /// <summary>
        /// Resources whose sub-category is in subCategories are not listed one by one; each such
        /// sub-category gets a single total label instead. EntityFlags.None matches every resource
        /// type, and only types and sub-categories with a count above zero are shown. Sub-category
        /// labels come before single resources.
        /// </summary>
        private GuiGridLayout createResourceLayout(EntityFlags categoryFlags, SubCategory[] subCategories)
        {
            // Grab the count of entities in the world that match the current filter
            // Create an image for each type of resource...
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            EntityTypeManager typeManager = TransientSingleton<EntityTypeManager>.CurrentInstance;
            List<EntityType> resources = typeManager.getTypeEntities<ResourceType>();
            List<ResourceType> foundResources = new List<ResourceType>(16);
            List<SubCategory> foundSubCategories = new List<SubCategory>(16);
            // Each counter is made once here only to test for a nonzero count; a new counter is
            // made later for the label.
            for (int index = 0; index < resources.Count; index++)
            {
                ResourceType resourceType = (ResourceType)resources[index];
                if (resourceType != null &&
                    (subCategories == null || Array.IndexOf(subCategories, resourceType.getSubCategory()) == -1))
                {
                    if (resourceType.hasAnyFlag(categoryFlags) || categoryFlags == EntityFlags.None)
                    {
                        EntityCounter counter = new EntityCounter(resourceType);
                        if (counter.getCount() > 0)
                        {
                            foundResources.Add(resourceType);
                        }
                    }
                }
            }

            if (subCategories != null)
            {
                for (int index = 0; index < subCategories.Length; index++)
                {
                    SubCategory category = subCategories[index];
                    SubCategoryCounter counter = new SubCategoryCounter(category);
                    if (counter.getCount() > 0)
                    {
                        foundSubCategories.Add(category);
                    }
                }
            }

            // Two sub-categories and nine resources give min(11, 8) = 8 columns, so the grid wraps
            // after eight labels.
            int columns = Mathf.Min(foundSubCategories.Count + foundResources.Count, 8);
            GuiGridLayout layout = new GuiGridLayout(columns);
            layout.setOuterMargin(0);
            layout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

            for (int index = 0; index < foundSubCategories.Count; index++)
            {
                SubCategory category = foundSubCategories[index];
                SubCategoryCounter counter = new SubCategoryCounter(category);
                GuiLabel label = createLabel(GlobalResources.getCategoryIcon(category),
                    counter.getCountString, "SubCategoryAmounts:" + category, GuiElementSize.VerySmall);
                layout.add(new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.Color));
            }

            for (int index = 0; index < foundResources.Count; index++)
            {
                ResourceType resourceType = foundResources[index];
                EntityCounter counter = new EntityCounter(resourceType);
                GuiLabel label = createLabel(resourceType.getIcon(), counter.getCountString, resourceType.getName(),
                    GuiElementSize.VerySmall);
                label.setTooltip(resourceType.getName());
                layout.add(label);
            }

            return layout;
        }

        /// <summary>
        /// Width ratio 2 and the resource background are shared by every count label in this file.
        /// The callback is called once, at build time, to choose the font size.
        /// </summary>
        private GuiLabel createLabel(Texture2D icon, StringCallback callback, string name, GuiElementSize size)
        {
            GuiLabel label = new GuiLabel(icon, callback, name, GuiElementSize.VerySmall);
            label.setWidthRatio(2.0f);
            label.setImageBackground(GlobalResources.getUiImage(UiImage.ResourceBackground));
            label.setWordWrap(false);
            label.setTextClipping(TextClipping.Overflow);
            // Counts of three or more characters get 85% of the font size, e.g. 20 * 85 / 100 =
            // 17, so they fit the fixed width. This check is not repeated when the count grows
            // later.
            if (callback().Length >= 3)
            {
                label.setFontSize(label.getFontSize() * 85 / 100);
            }

            return label;
        }

        /// <summary>
        /// Same as the string overload except that the tooltip is a callback, so it follows the
        /// cached strings that updateStrings refreshes.
        /// </summary>
        private GuiLabel createLabel(Texture2D icon, StringCallback callback, StringCallback tooltipCallbacl, GuiElementSize size)
        {
            GuiLabel label = new GuiLabel(icon, callback, tooltipCallbacl, GuiElementSize.VerySmall);
            label.setWidthRatio(2.0f);
            label.setImageBackground(GlobalResources.getUiImage(UiImage.ResourceBackground));
            label.setWordWrap(false);
            label.setTextClipping(TextClipping.Overflow);
            if (callback().Length >= 3)
            {
                label.setFontSize(label.getFontSize()*85/100);
            }

            return label;
        }

        /// <summary>
        /// Adds one label for every domestic, non-commensal animal type, even when its count is
        /// zero, each in its own sub-grid. A final stables label shows animal capacity, with the
        /// two-line sheltered tooltip read through a callback.
        /// </summary>
        public GuiGridLayout createAnimalsLayout()
        {
            GuiGridLayout layout = new GuiGridLayout();
            layout.setOuterMargin(0f);
            layout.setInnerMargin(GuiConstants.getMargin() * 0.334f);
            List<EntityType> list = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<AnimalType>();
            int count = list.Count;
            for (int index = 0; index < count; index++)
            {
                AnimalType resourceType = (AnimalType)list[index];
                if (resourceType.hasAnyFlag(EntityFlags.Domestic) && !resourceType.hasAnyFlag(EntityFlags.Commensal))
                {
                    GuiGridLayout itemLayout = new GuiGridLayout();
                    itemLayout.setMargin(0f);
                    BeingCounter counter = new BeingCounter(resourceType);
                    GuiLabel animalLabel = createLabel(resourceType.getSmallIcon(), counter.getCountString,
                        resourceType.getName(),
                        GuiElementSize.VerySmall);
                    itemLayout.add(new GuiModifier(animalLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));
                    layout.add(itemLayout);
                }
            }

            CallbackCounter shelterCounter = new CallbackCounter(TransientSingleton<EntityManager>.CurrentInstance.getAnimalCapacity, true);
            GuiLabel stableLabel = createLabel(TransientSingleton<EntityTypeConstants>.CurrentInstance.getStablesType().getIcon(),
                shelterCounter.getCountString, getShelteredAnimalsTooltip,
                GuiElementSize.VerySmall);
            layout.add(new GuiModifier(stableLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));
            return layout;
        }

        /// <summary>
        /// The index chooses the tracked variable and the chart data source. The chart scales with
        /// screen height: at 1080 pixels it is 243 by 81. The variable's icon is drawn over the
        /// chart in the frame layout and tinted unless it is a colour icon.
        /// </summary>
        public GuiGridLayout createChartsLayout(int index)
        {
            GuiGridLayout layout = new GuiGridLayout(-1);
            layout.setOuterMargin(0);
            GuiFrameLayout itemLayout = new GuiFrameLayout();
            itemLayout.setMargin(0);
            TrackedVariable trackedVariable = TransientSingleton<ChartsManager>.CurrentInstance.getTrackedVariable(index);
            ChartCallback chartCallback = new ChartCallback(index);
            GuiChart foodChart = new GuiChart(new Vector2(Screen.height * 0.225f, Screen.height * 0.075f),
                chartCallback.getValues, GuiFlags.NumbersOnRight);
            itemLayout.add(foodChart);
            GuiLabel foodLabel = new GuiLabel(trackedVariable.getIcon());
            foodLabel.setTooltip(trackedVariable.getName());
            GuiElement finalLabel = foodLabel;
            if (!trackedVariable.isColorIcon())
            {
                finalLabel = new GuiModifier(foodLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color);
            }

            itemLayout.add(finalLabel);
            layout.add(itemLayout);
            
            return layout;
        }

        /// <summary>
        /// Two alert-level toggles, then buttons to open and to close all gates.
        /// </summary>
        public GuiGridLayout createDefenseLayout()
        {
            GuiGridLayout layout = new GuiGridLayout();
            layout.setOuterMargin(0f);
            layout.setOuterMargin(0f);
            layout.add(createAlertButton(AlertLevel.NoAlert, Icon.AlertLevelNoAlert));
            layout.add(createAlertButton(AlertLevel.Alert, Icon.AlertLevelAlert));
            layout.setOuterMargin(0f);
            layout.add(createGateButton(GlobalResources.getIcon(Icon.OpenGates), StringList.get("tooltip_open_all_gates"), openGates));
            layout.add(createGateButton(GlobalResources.getIcon(Icon.CloseGates), StringList.get("tooltip_close_all_gates"), closeGates));
            return layout;
        }

        private GuiElement createGateButton(Texture2D icon, string text, VoidCallback callback)
        {
            GuiButton button = new GuiButton(icon, text, GuiElementSize.Small, callback);
            return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        /// <summary>
        /// Registers the button in mAlertButtons by level, so level values must lie within the
        /// array's two slots. Starts toggled on when it matches the settlement's current level.
        /// Clicks and toggles both go to onAlert.
        /// </summary>
        private GuiElement createAlertButton(AlertLevel alertLevel, Icon icon)
        {
            GuiButtonToggle button = new GuiButtonToggle(GlobalResources.getIcon(icon),
                StringList.get("tooltip_" + Util.camelCaseToLowerCase(alertLevel.ToString())),
                GuiElementSize.Small, onAlert, alertLevel);
            mAlertButtons[(int)alertLevel] = button;
            button.setToggleCallback(onToggle, alertLevel);

            if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == alertLevel)
            {
                button.setValue(true);
            }

            return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        private void openGates()
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setGatesOpen(true);
        }

        private void closeGates()
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setGatesOpen(false);
        }

        /// <summary>
        /// Works as a radio group: every button is cleared, the chosen one is set, then the
        /// settlement's level is changed. Clicking Alert leaves only the Alert slot on.
        /// </summary>
        private void onAlert(object parameter)
        {
            for (int index = 0; index < mAlertButtons.Length; index++)
            {
                mAlertButtons[index].setValue(false);
            }

            mAlertButtons[(int)parameter].setValue(true);
            TransientSingleton<SettlementManager>.CurrentInstance.setAlertLevel((AlertLevel)parameter);
        }

        /// <summary>
        /// Ignores the new toggle state and re-selects the tag's level, so toggling the active
        /// button off leaves it on.
        /// </summary>
        private void onToggle(object tag, bool active)
        {
            onAlert(tag);
        }

        /// <summary>
        /// Only the current view is written; everything else is rebuilt from it.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serializeCondensed(mSaveState, serializerState);
        }

        /// <summary>
        /// Overwrites the current view but does not rebuild the panel; a later refresh shows the
        /// loaded view.
        /// </summary>
        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserializeCondensed(mSaveState, deserializerState);
        }

        /// <summary>
        /// Sets the CustomizePanels interaction flag on every press. Leaving the selector goes to
        /// Count, so only the settings button stays until a view is picked.
        /// </summary>
        private void showSelector()
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.setGameInteractionFlag(GameInteractionFlags.CustomizePanels);
            if (mSaveState.CurrentLayout == QuickPanelLayout.Selector)
            {
                mSaveState.CurrentLayout = QuickPanelLayout.Count;
            }
            else
            {
                mSaveState.CurrentLayout = QuickPanelLayout.Selector;
            }

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
        }

        /// <summary>
        /// Tooltip getters handed to labels as callbacks, returning whatever updateStrings cached
        /// last.
        /// </summary>
        private string getPopulationTooltip()
        {
            return mPopulationTooltip;
        }

        private string getKnowledgeTooltip()
        {
            return mKnowledgeTooltip;
        }

        /// <summary>
        /// Reads the panel directly, so init must have run; child panels call this and getSize
        /// while they are rebuilt.
        /// </summary>
        public Vector2 getPosition()
        {
            return mPanel.getPosition();
        }

        public Vector2 getSize()
        {
            return mPanel.getSize();
        }

        /// <summary>
        /// Returns 0 before init or after destroy, when there is no panel.
        /// </summary>
        public float getHeight()
        {
            if (mPanel == null)
            {
                return 0;
            }
            else
            {
                return mPanel.getHeight();
            }
        }
    }
}
