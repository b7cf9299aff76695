/*
 * Builds the technology panel. It is a grid of six era columns in which each tech type appears as
 * an unlocked icon, a clickable research button or a locked label, and arrows link techs that
 * depend on each other. When the layout is created, tech types are first grouped into dependency
 * chains in mTechLists. Each chain then becomes one row of the grid, and each tech in it is placed
 * in the column of its era. Era labels sit above the grid and era background images share a frame
 * with it, each coloured by whether its era is past, current or ahead. A click on a research
 * button goes to onTechResearched, which may show a confirmation dialog before onTechConfirmed
 * unlocks the tech.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class GuiTechPanel : GuiInfoPanel
    {
        private EntityManager mEntityManager;
        private KnowledgeManager mKnowledgeManager;
        private Texture2D mBackgroundLocked;
        private Texture2D mBackgroundUnlocked;
        private Texture2D mBackgroundCurrent;
        private Texture2D mIconLockedBackground;
        private Texture2D mIconUnlockedBackground;
        private Texture2D mEraTechOverlay;
        private Texture2D mEraTechOverlayLocked;
        private Texture2D mPointsOverlay;
        /// <summary>
        /// Dependency chains built by addTech: each tech in an inner list requires, or is required
        /// by, the entry appended just before it. The outer index is the grid row, and it is what
        /// eraI and eraStarts index in populateLayout.
        /// </summary>
        private List<List<TechType>> mTechLists = new List<List<TechType>>();
        /// <summary>
        /// Tech picked in onTechResearched and waiting for onTechConfirmed; null otherwise.
        /// </summary>
        private TechType mResearchedTech;
        /// <summary>
        /// Knowledge-points icon and counter returned by getTitleExtra; null until createLayout has
        /// run populateLayout.
        /// </summary>
        private GuiGridLayout mTitleExtra;
        private GuiGridLayout mMainLayout;
        /// <summary>
        /// Gap between era columns before scaling by GuiConstants.getAdjustedSize; the same value
        /// sizes the era-tech overlay on icons.
        /// </summary>
        private const float EraSeparation = 8;
        
        public GuiTechPanel()
        {
            mEntityManager = TransientSingleton<EntityManager>.CurrentInstance;
            mKnowledgeManager = TransientSingleton<KnowledgeManager>.CurrentInstance;

            mBackgroundLocked = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_locked");
            mBackgroundUnlocked = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_unlocked");
            mBackgroundCurrent = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_current");
            mIconLockedBackground = ResourceUtil.load<Texture2D>("Main/TechPanel/icon_locked_background");
            mIconUnlockedBackground = ResourceUtil.load<Texture2D>("Main/TechPanel/icon_unlocked_background");
            mEraTechOverlay = ResourceUtil.load<Texture2D>("Main/TechPanel/era_tech_overlay");
            mEraTechOverlayLocked = ResourceUtil.load<Texture2D>("Main/TechPanel/era_tech_overlay_locked");
            mPointsOverlay = ResourceUtil.load<Texture2D>("Main/TechPanel/points_overlay");
        }
        
        protected override GuiLayout createLayout()
        {
            mMainLayout = new GuiGridLayout(1, GuiFlags.None);

            populateLayout();

            return mMainLayout;
        }
        
        private void populateLayout()
        {
            // The current era sets the colours of labels and backgrounds; eras are compared by
            // their integer order.
            Era era = mKnowledgeManager.getEra();
            float techSpacing = getTechSpacing();
            float eraWidth = getEraWidth();
            float eraSeparation = GuiConstants.getAdjustedSize(EraSeparation);

            mMainLayout.clear();
            mMainLayout.setMargin(0);

            // Title
            mTitleExtra = new GuiGridLayout(-1, GuiFlags.None);
            // Title extra row: the knowledge icon followed by the point counter.
            mTitleExtra.setInnerMargin(GuiConstants.getMargin());
            mTitleExtra.setOuterMargin(0);

            GuiLabel knowledgePointsIcon = new GuiLabel(GlobalResources.getIcon(Icon.Techs), GuiElementSize.Large, GuiFlags.None);
            knowledgePointsIcon.setTooltip(StringList.get("tooltip_knowledge_points"));
            mTitleExtra.add(new GuiModifier(knowledgePointsIcon, GuiSettings.Instance.TechPanelKnowledgeIconColor, ColorModifierType.Color));
            // knowledgePointsString is passed as a method, not as a computed string, so the label
            // receives a function that reads the amount from the knowledge manager.
            GuiLabel knowledgePointsAmount = new GuiLabel(null, knowledgePointsString, StringList.get("tooltip_knowledge_points"), GuiElementSize.Large, GuiFlags.None);
            knowledgePointsAmount.setSkinFont(SkinFont.Title);
            knowledgePointsAmount.setTextColor(GuiSettings.Instance.TechPanelKnowledgeTextColor);
            // The counter gets a fixed width of one very-large icon, not a width taken from its
            // text.
            knowledgePointsAmount.setWidth(GuiConstants.getIconSize(GuiElementSize.VeryLarge));
            mTitleExtra.add(knowledgePointsAmount);

            // Build technology lists
            List<EntityType> techTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();
            // Cleared first so each build starts from fresh chains, since addTech only appends to
            // the lists already present.
            mTechLists.Clear();
            // Rows depend on the order getTypeEntities returns: a tech joins the first chain whose
            // current last entry it is linked to, so another order can give other rows.
            foreach (TechType techType in techTypes)
            {
                addTech(techType);
            }

            // Locked/unlocked labels
            GuiGridLayout eraLabels = new GuiGridLayout(-1, GuiFlags.None);
            // Header row of era names; it uses the same widths and gaps as the body columns, so
            // each name sits over its column.
            eraLabels.setMargin(0.0f);

            // The count of six eras is fixed here and in the loops below, and the values 0 to 5
            // are cast straight to Era.
            for (int i = 0; i < 6; i++)
            {
                GuiGridLayout eraLabel = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
                eraLabel.setOuterMargin(0);

                Era eraValue = (Era)i;
                Color textColor = GuiSettings.Instance.TechPanelTextLockedColor;
                // The current era gets its own colour and earlier eras the unlocked colour; later
                // eras keep the locked colour.
                if (era == eraValue)
                {
                    textColor = GuiSettings.Instance.TechPanelTextCurrentColor;
                }
                else if (eraValue < era)
                {
                    textColor = GuiSettings.Instance.TechPanelTextUnlockedColor;   
                }

                GuiLabel eraLabelLabel = new GuiLabel(StringList.get("era_" + Util.camelCaseToLowerCase(eraValue.ToString())), GuiElementSize.Large, GuiFlags.AutoSize);
                // Height is 1.5 times the auto-sized height, and the width is set to eraWidth to
                // match the column below.
                eraLabelLabel.setHeight(eraLabelLabel.getSize().y * 1.5f);
                eraLabelLabel.setTextColor(textColor);
                eraLabelLabel.setSkinFont(SkinFont.Bold);
                eraLabelLabel.setWidth(eraWidth);
                eraLabelLabel.setAlignment(TextAnchor.MiddleCenter);
                eraLabel.add(eraLabelLabel);
                eraLabels.add(eraLabel);

                // Spacers go only between labels: six labels and five gaps, the same as the column
                // gaps in the body.
                if (i < 5)
                    eraLabels.add(new GuiSpacing(eraSeparation, 1.0f));
            }

            // Technologies
            GuiGridLayout body = new GuiGridLayout(6, GuiFlags.None);
            // Six columns, so every six cells added form one row; each chain below adds exactly
            // six tier cells.
            body.setMargin(0.0f);

            // A row of six empty cells of margin height pads the top; the same row is added at the
            // bottom.
            for (int i = 0; i < 6; i++)
            {
                body.add(new GuiSpacing(0.0f, GuiConstants.getMargin()));
            }

            int eraCount = mTechLists.Count;
            // eraStarts[r] keeps the first arrow drawn within chain r. Arrows from later rows that
            // relate to chain r start from that arrow rather than from a tech icon.
            GuiArrow[] eraStarts = new GuiArrow[eraCount];
            for (int eraI = 0; eraI < eraCount; eraI++)
            {
                List<TechType> techList = mTechLists[eraI];
                // techI carries over between tiers, so each tech is placed once, in the column
                // reached while walking the chain in order.
                int techI = 0;
                // Previous tech placed in this chain, the source of the next in-chain arrow.
                GuiElement parentElement = null;
                for (int tierI = 0; tierI < 6; tierI++)
                {                    
                    Era tierEra = (Era)tierI;

                    GuiGridLayout tierLayout = new GuiGridLayout(-1, GuiFlags.None);
                    tierLayout.setOuterMargin(GuiConstants.getMargin() * 0.75f);
                    tierLayout.setInnerMargin(0);

                    // Quarter-spacing padding on both sides of the techs in each cell.
                    tierLayout.add(new GuiSpacing(techSpacing * 0.25f, 1));
                    
                    if (techI < mTechLists[eraI].Count)
                    {
                        for (; techI < mTechLists[eraI].Count; techI++)
                        {
                            TechType tech = mTechLists[eraI][techI];
                            // Stop at the first tech of another era; it and the rest of the chain
                            // wait for later columns. Example: a chain with eras [0, 0, 2] puts
                            // two techs in column 0, none in column 1 and the last in column 2.
                            if (tech.getEra() != tierEra)
                                break;

                            GuiElement techElement = createTechElement(tech);
                            tierLayout.add(techElement);

                            // A full spacing gap follows a tech only when the next tech in the
                            // chain requires it.
                            if (techI < mTechLists[eraI].Count - 1)
                            {
                                TechType nextTech = mTechLists[eraI][techI + 1];
                                if (nextTech.hasRequirement(tech))
                                    tierLayout.add(new GuiSpacing(techSpacing, 1));
                            }

                            // The first tech of a chain gets no arrow; only the first in-chain
                            // arrow is saved in eraStarts.
                            if (parentElement != null)
                            {
                                GuiArrow arrow = new GuiArrow(parentElement, techElement);
                                tierLayout.add(arrow);

                                if(eraStarts[eraI] == null)
                                    eraStarts[eraI] = arrow;
                            }
                            // Links this tech to an earlier row that depends on it or that it
                            // depends on, drawing from that row's saved first arrow.
                            int previousI = findPreviousRequirement(tech, eraI);
                            if (previousI >= 0)
                            {
                                tierLayout.add(new GuiArrow(eraStarts[previousI], techElement));
                            }

                            parentElement = techElement;
                        }
                    }

                    tierLayout.add(new GuiSpacing(techSpacing * 0.25f, 1));

                    // Each cell is eraWidth wide; the first five also carry the separation gap,
                    // matching the labels and backgrounds.
                    tierLayout.setWidth(eraWidth);
                    if (tierI < 5)
                    {
                        tierLayout.add(new GuiSpacing(eraSeparation, 1));
                        tierLayout.setWidth(eraWidth + eraSeparation);
                    }
                    
                    body.add(tierLayout);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                body.add(new GuiSpacing(0.0f, GuiConstants.getMargin()));
            }

            // Era backgrounds
            GuiGridLayout eraBackgrounds = new GuiGridLayout(-1, GuiFlags.None);
            // Built after the body because each background takes the height body.getSize().y,
            // which is only known once all rows are in.
            eraBackgrounds.setMargin(0.0f);

            for (int i = 0; i < 6; i++)
            {
                Era eraValue = (Era)i;
                // Later eras get the locked image, the current era its own image, and earlier eras
                // the unlocked image.
                if (era < eraValue)
                {
                    eraBackgrounds.add(new GuiImage(mBackgroundLocked, eraWidth, body.getSize().y, GuiFlags.None));
                }
                else if (era == eraValue)
                {
                    eraBackgrounds.add(new GuiImage(mBackgroundCurrent, eraWidth, body.getSize().y, GuiFlags.None));
                }
                else
                {
                    eraBackgrounds.add(new GuiImage(mBackgroundUnlocked, eraWidth, body.getSize().y, GuiFlags.None));
                }

                if (i < 5)
                    eraBackgrounds.add(new GuiSpacing(eraSeparation, 1.0f));
            }

            // Body frame
            GuiFrameLayout bodyFrame = new GuiFrameLayout(GuiFlags.None);
            bodyFrame.setMargin(0.0f);

            // The frame holds the backgrounds and the body together, so each era image spans the
            // full height of the tech grid.
            bodyFrame.add(eraBackgrounds);
            bodyFrame.add(body);
            
            // Body and summary
            GuiGridLayout mainBody = new GuiGridLayout(1, GuiFlags.None);
            // Era names above the framed grid, all on a tiled box background.
            mainBody.add(eraLabels);
            mainBody.add(bodyFrame);
            mainBody.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

            mMainLayout.add(mainBody);
        }

        /// <summary>
        /// Returns the first row below maxI that holds any tech which techType requires or which
        /// requires techType, or -1 if none. Only lower rows are searched, so each cross-row arrow
        /// runs from an earlier row to a later one.
        /// </summary>
        int findPreviousRequirement(TechType techType, int maxI)
        {
            for (int i = 0; i < maxI; i++)
            {
                for (int j = 0; j < mTechLists[i].Count; j++)
                {
                    if (techType.hasRequirement(mTechLists[i][j]))
                    {
                        return i;
                    }
                    else if (mTechLists[i][j].hasRequirement(techType))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
        
        private float getTechSpacing()
        {
            return GuiConstants.getIconSize(GuiElementSize.Small);
        }

        private float getTechIconSize()
        {
            return GuiConstants.getIconSize(GuiElementSize.Medium);
        }

        /// <summary>
        /// Room for three medium icons, two margins and 2.5 tech spacings. Assuming an icon size of
        /// 48, a margin of 8 and a spacing of 24: 144 + 16 + 60 = 220.
        /// </summary>
        private float getEraWidth()
        {
            float techSpacing = getTechSpacing();
            return getTechIconSize() * 3 + GuiConstants.getMargin() * 2 + techSpacing * 2.5f;
        }

        /// <summary>
        /// Picks one of three forms. A tech that has entities of its type shows as unlocked, one
        /// the knowledge manager reports as unlockable becomes a research button, and any other
        /// tech is a locked label.
        /// </summary>
        private GuiElement createTechElement(TechType tech)
        {
            bool eraTech = tech.hasAnyFlag(EntityFlags.EraTech);
            // A tech counts as researched when any entity of its type exists.
            if (mEntityManager.anyOfEntityType(tech))
            {
                GuiOverlayLabel techLabel = new GuiOverlayLabel(tech.getIcon(), GuiElementSize.Large);
                techLabel.setTooltip("EntityTypeUnlocked:" + tech.getId());
                techLabel.setImageBackground(mIconUnlockedBackground);
                return new GuiModifier(techLabel, GuiSettings.Instance.TechPanelIconUnlockedColor, ColorModifierType.ContentColor);
            }
            else if (mKnowledgeManager.isUnlockable(tech))
            {
                // The tech is passed as the tag, so onTechResearched receives the tech of the
                // button that was clicked.
                GuiOverlayButton techButton = new GuiOverlayButton(tech.getIcon(), "EntityTypeUnlock:" + tech.getId(), GuiElementSize.Medium, onTechResearched, tech);
                GuiElement element = techButton;
                techButton.setClickSound(AudioList<AudioListGameUi>.Instance.UnlockTech);
                if (eraTech)
                    techButton.setOverlayImage(mEraTechOverlay, GuiConstants.getAdjustedSize(EraSeparation));
                // The corner overlay shows the tech's knowledge cost.
                techButton.setCornerOverlay(mPointsOverlay, tech.getKnowledgeRequired().ToString(), GuiConstants.getAdjustedSize(24));

                // A research marker takes precedence: the button is wrapped in a GuiMarker, and
                // the lock-flag modifier is then not applied.
                if (TransientSingleton<MarkerManager>.CurrentInstance.anyResearchMarkers(tech))
                {
                    element = new GuiMarker(element);
                }
                else if (TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Techs))
                {
                    element = new GuiModifier(element, false);
                }

                return element;
            }
            else
            {
                GuiOverlayLabel techLabel = new GuiOverlayLabel(tech.getIcon(), GuiElementSize.Large);
                techLabel.setTooltip("EntityTypeRequirements:" + tech.getId());
                techLabel.setImageBackground(mIconLockedBackground);
                if (eraTech)
                    techLabel.setOverlayImage(mEraTechOverlayLocked, GuiConstants.getAdjustedSize(EraSeparation));

                Era currentEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();
                // && binds tighter than ||, so the cost shows for techs of the current or earlier
                // eras, and for era techs one era ahead. Example: in era 2, an era tech of era 3
                // shows its cost and an ordinary tech of era 3 does not.
                if (tech.getEra() <= currentEra || eraTech && tech.getEra() <= currentEra + 1)
                {
                    techLabel.setCornerOverlay(mPointsOverlay, tech.getKnowledgeRequired().ToString(), GuiConstants.getAdjustedSize(24));
                }

                return new GuiModifier(techLabel, GuiSettings.Instance.TechPanelIconLockedColor, ColorModifierType.ContentColor);
            }
        }
        
        private string knowledgePointsString()
        {
            return mKnowledgeManager.getKnowledgeAmount().ToString();
        }

        /// <summary>
        /// Appends techType to the first chain whose last entry requires it or is required by it,
        /// and otherwise starts a new chain. Only the last entry is compared, so a tech linked to
        /// an earlier entry of a chain starts a new row.
        /// </summary>
        private void addTech(TechType techType)
        {
            int listCount = mTechLists.Count;
            for (int i = 0; i < listCount; i++)
            {
                List<TechType> techList = mTechLists[i];
                if (techList.Count > 0)
                {
                    TechType tech = mTechLists[i][techList.Count - 1];
                    if (tech.hasRequirement(techType))
                    {
                        techList.Add(techType);
                        return;
                    }
                    else if (techType.hasRequirement(tech))
                    {
                        techList.Add(techType);
                        return;
                    }
                }
            }
            List<TechType> newList = new List<TechType>();
            newList.Add(techType);
            mTechLists.Add(newList);
        }
                
        public override string getTitle()
        {
            return StringList.get("techs");
        }
        
        public override GuiLayout getTitleExtra()
        {
            return mTitleExtra;
        }
        
        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Techs);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelTechs;
        }
        
        /// <summary>
        /// Stores the clicked tech, then either closes the panel and shows a confirmation dialog
        /// with onTechConfirmed as its callback, or unlocks the tech at once. The dialog appears
        /// only when the game mode has confirm texts and the tech has ConfirmResearch; its text key
        /// is confirm_research_ followed by the tech id.
        /// </summary>
        public void onTechResearched(object tag)
        {
            mResearchedTech = (TechType)tag;
            if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().hasTechConfirmTexts() 
                && mResearchedTech.hasAnyFlag(EntityFlags.ConfirmResearch))
            {
                close();
                TransientSingleton<GameGuiManager>.CurrentInstance.showConfirmResearchDialog(StringList.get("confirm_research_" + mResearchedTech.getId()), onTechConfirmed);
            }
            else
            {
                onTechConfirmed();
            }
        }
        
        /// <summary>
        /// Unlocks the tech stored by onTechResearched and clears it, so it needs that call to have
        /// run first.
        /// </summary>
        public void onTechConfirmed()
        {
            mKnowledgeManager.unlockTech(mResearchedTech, UnlockTechFlags.None);
            mResearchedTech = null;
        }
        
        public override string getHelpId()
        {
            return "techs";
        }

        /// <summary>
        /// Closes this panel before the knowledge progress panel opens.
        /// </summary>
        public void openKnowledgeProgressPanel()
        {
            close();
            TransientSingleton<GameGuiManager>.CurrentInstance.showKnowledgeProgressPanel();
        }
    }
}
