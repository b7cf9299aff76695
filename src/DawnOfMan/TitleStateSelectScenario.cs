/*
 * Builds the title-screen scenario picker. init gathers built-in scenario paths from a list
 * resource, then every `*.scn.xml` file in the workshop item folders. It reads each file's
 * metadata, sorts the scenarios into per-category groups and creates the background panel once.
 * initUi rebuilds the whole layout for mCurrentCategory. A category button only changes that field
 * and reruns initUi, so scenarios are loaded once per init, and init must run before initUi can
 * read the groups. Picking an available entry hands its metadata to the details state, while back
 * returns to the main title state.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DawnOfMan {

public class TitleStateSelectScenario : TitleState {
    /// <summary>
    /// Unscaled size of a full entry. Small entries are half as wide less a quarter margin and
    /// 0.666 as tall: with an adjusted size equal to the input and a margin of 8, that is 388 by
    /// about 111.9.
    /// </summary>
    private static readonly Vector2 EntrySize = new Vector2(780, 168); 

    /// <summary>
    /// Scenario paths; index i here matches index i in mScenarioMetadatas.
    /// </summary>
    private List<string>
        mScenarios;
    private ScenarioMetadata[] 
        mScenarioMetadatas;
    private GuiGridLayout 
        mMainLayout;
    private const int 
        GridScenarioCount = 3;
    /// <summary>
    /// One group list per category, indexed by the category's int value; the category button loop
    /// in initUi walks the same four values 0 to 3.
    /// </summary>
    private List<ScenarioGroup>[]
        mScenarioCategories = new List<ScenarioGroup>[4];
    /// <summary>
    /// Category initUi displays; onScenarioCategorySelected replaces it.
    /// </summary>
    private ScenarioCategory
        mCurrentCategory = ScenarioCategory.Freeplay;

    /// <summary>
    /// Category the screen opens on.
    /// </summary>
    public TitleStateSelectScenario(ScenarioCategory category = ScenarioCategory.Freeplay) : base() {
        mCurrentCategory = category;
    }

    public override void init() {
        mScenarios = new List<string>();
        addBuiltinScenarios(mScenarios);
        // Indices below this count are built-in scenarios; indices at or above it came from
        // workshop folders.
        int privateScenarioCount = mScenarios.Count;
        addWorkshopScenarios(mScenarios);
        mScenarioMetadatas = new ScenarioMetadata[mScenarios.Count];
        for (int i = 0; i < mScenarios.Count; i++) {
            ScenarioMetadata metadata = new ScenarioMetadata();
            // Fills metadata from the file, then RelativePath is set to the list path so
            // onScenarioSelected can locate the file later.
            Deserializer.deserializePath(mScenarios[i], metadata);
            mScenarioMetadatas[i] = metadata;
            mScenarioMetadatas[i].RelativePath = mScenarios[i];
            // Workshop scenarios land in Community whatever category their file declares.
            if (i >= privateScenarioCount) {
                mScenarioMetadatas[i].Category = ScenarioCategory.Community;
            }
        }
        // Build categories
        for (int i = 0; i < mScenarioCategories.Length; i++) {
            // Lists are recreated on each init, so a second init does not duplicate entries.
            mScenarioCategories[i] = new List<ScenarioGroup>();
        }
        for (int i = 0; i < mScenarios.Count; i++) {
            // Groups appear in order of first use during the scan, built-in list order before
            // workshop order.
            List<ScenarioGroup> scenarios = mScenarioCategories[(int) mScenarioMetadatas[i].Category];
            string groupId = mScenarioMetadatas[i].GroupId;
            // The lookup matches a null group id to an existing null-id group, so every ungrouped
            // scenario in a category shares one group.
            ScenarioGroup group = findGroup(scenarios, groupId);
            if (group == null) {
                group = new ScenarioGroup(groupId);
                scenarios.Add(group);
            }
            group.addScenario(new ScenarioInfo(mScenarios[i], mScenarioMetadatas[i]));
        }
        // Single-column root that initUi refills; the panel created below wraps it only once.
        mMainLayout = new GuiGridLayout(1); 
        initUi();
        GuiPanel bgPanel = GuiManager.Instance.createPanel(mMainLayout);
        bgPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight); 
    }

    private void initUi() {
        GameApi api = GameApi.Instance;
        // Clearing lets a category switch rebuild the contents without creating another panel.
        mMainLayout.clear();
        mMainLayout.setInnerMargin(GuiConstants.getMargin() * 1.0f);
        GuiGridLayout panel = new GuiGridLayout(1);
        panel.setInnerMargin(0);
        panel.setOuterMargin(GuiConstants.getMargin());
        panel.setBackground(SkinTexture.BoxLayout);
        // Header
        GuiLabel title = GuiUtil.createMenuTitle(StringList.get("menu_select_scenario"));
        mMainLayout.add(title);
        // Scroll
        bool small = mCurrentCategory != ScenarioCategory.Freeplay;
        List<ScenarioGroup> groups = mScenarioCategories[(int) mCurrentCategory];
        GuiGridLayout scrollLayout = new GuiGridLayout(1);
        scrollLayout.setOuterMargin(GuiConstants.getMargin());
        // Non-Freeplay categories show one titled section per group, each with a two-column grid
        // of entries.
        if (mCurrentCategory != ScenarioCategory.Freeplay) {
            for (int i = 0; i < groups.Count; i++) {
                ScenarioGroup group = groups[i];
                // A null group id uses the shared misc label; otherwise the group id itself is the
                // string key.
                string groupName = group.getGroupId() == null ? StringList.get("menu_misc_scenarios") : StringList.get(group.getGroupId());
                GuiGridLayout groupLayout = new GuiGridLayout(1);
                groupLayout.setOuterMargin(0);
                groupLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
                GuiLabel groupLabel = new GuiLabel(groupName, GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
                groupLabel.setTextColor(GuiSettings.Instance.TextColorBright);
                groupLayout.add(groupLabel);
                GuiGridLayout rowLayout = new GuiGridLayout(2);
                rowLayout.setOuterMargin(0);
                for (int j = 0; j < group.getScenarioCount(); j++) {
                    ScenarioInfo scenario = group.getScenario(j);
                    rowLayout.add(createScenarioElement(scenario.getPath(), scenario.getMetadata(), GuiConstants.getMargin(), small));
                }
                groupLayout.add(rowLayout);
                groupLayout.add(new GuiSpacing(GuiElementSize.Small));
                scrollLayout.add(groupLayout);
            }
        } else {
            // Freeplay lists only its first group in a single column, so at least one Freeplay
            // scenario must exist, and any later Freeplay group is not shown.
            ScenarioGroup group = groups[0];
            for (int i = 0; i < group.getScenarioCount(); i++) {
                ScenarioInfo scenario = group.getScenario(i);
                scrollLayout.add(createScenarioElement(scenario.getPath(), scenario.getMetadata(), GuiConstants.getMargin(), small));
            }
        } 
        // Empty scenarios if no options
        if (mCurrentCategory == ScenarioCategory.Community) {
            // An empty Community tab shows explanatory text instead, worded by whether the
            // workshop is enabled. It spans a full entry width less half a margin and three
            // entries of height.
            if (groups.Count == 0) { 
                string body = StringList.get(!api.isWorkshopEnabled() ? "community_generic_text" : "community_workshop_text");
                GuiLabel bodyLabel = new GuiLabel(body, GuiElementSize.Small, GuiFlags.None, float.MaxValue); 
                bodyLabel.setSize(GuiConstants.getAdjustedSize(EntrySize.x) - (GuiConstants.getMargin() * 0.5f), GuiConstants.getAdjustedSize(EntrySize.y) * 3);
                bodyLabel.setTextColor(GuiSettings.Instance.TextColor);
                bodyLabel.setAlignment(TextAnchor.MiddleCenter);
                scrollLayout.add(bodyLabel);
            }
        }
        // Categories
        GuiGridLayout categoriesLayout = new GuiGridLayout(3);
        categoriesLayout.setBackground(SkinTexture.BoxLayout);
        float buttonHeight = GuiConstants.getAdjustedSize(52);
        float buttonWidth = buttonHeight * 5;
        for (int i = 0; i < 4; i++) {
            ScenarioCategory category = (ScenarioCategory) i;
            if (isCategoryEnabled(category)) {
                // The label key is "scenario_category_" plus the enum name run through
                // camelCaseToLowerCase, and the category value is the button's callback tag.
                GuiButton categoryButton = new GuiButton(StringList.get("scenario_category_" + Util.camelCaseToLowerCase(category.ToString())), GuiElementSize.Large, onScenarioCategorySelected, category);
                categoryButton.setSkinFont(SkinFont.Normal);
                categoryButton.setTextColor(GuiSettings.Instance.ButtonTextColor);
                categoryButton.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
                categoryButton.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(22f)));
                categoryButton.setSize(buttonWidth, buttonHeight);
                categoryButton.setEnterSound(AudioListGlobal.Instance.ButtonEnter);
                // The selected category's button gets the active wide-button texture.
                if (mCurrentCategory == category) {
                    categoryButton.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.WideButtonActive));
                }
                categoriesLayout.add(categoryButton); 
            }
        }
        mMainLayout.add(categoriesLayout);
        // Scroll view capped at half the screen height.
        GuiScrollLayout scrollLayoutScroll = new GuiScrollLayout(scrollLayout, Screen.height * 0.5f);
        panel.add(scrollLayoutScroll);
        mMainLayout.add(panel);
        // Actions.
        GuiGridLayout actionsLayout = new GuiGridLayout(-1);
        actionsLayout.setOuterMargin(0);
        GuiButton backButton = GuiUtil.createBackButton(onBack); 
        actionsLayout.add(backButton);
        if (mCurrentCategory == ScenarioCategory.Community) {
            if (api.isWorkshopEnabled()) {
                // Spacer pushes the workshop button right: the scroll content width minus the back
                // button width and two margins.
                actionsLayout.add(new GuiSpacing(scrollLayout.getWidth() - backButton.getWidth() - (GuiConstants.getMargin() * 2)));
                actionsLayout.add(new GuiButton(GlobalResources.getIcon(Icon.SteamWorkshop), StringList.get("tooltip_steam_workshop"), GuiElementSize.Medium, onWorkshop));
            }
        }
        if (mCurrentCategory == ScenarioCategory.Freeplay) {
            GuiLayout milestonesLayout = createTotalMilestonesLayout();
            // The spacer width uses actionsLayout's width at this point, which already includes
            // the back button, so the milestone total sits at the right edge.
            actionsLayout.add(new GuiSpacing(scrollLayout.getWidth() - milestonesLayout.getWidth() - actionsLayout.getWidth(), 1));
            actionsLayout.add(milestonesLayout);
        }
        mMainLayout.add(actionsLayout);
    }

    /// <summary>
    /// Development is never offered, Community depends on the API flag, and every other category is
    /// offered.
    /// </summary>
    private bool isCategoryEnabled(ScenarioCategory category) {
        if (category == ScenarioCategory.Community) {
            return GameApi.Instance.isCommunityContentEnabled();
        }
        if (category == ScenarioCategory.Development) {
            return false;
        }
        return true;
    }

    private void onWorkshop() {
        // Opens the workshop on the scenarios section.
        GameApi.Instance.openWorkshop("scenarios");
    }

    /// <summary>
    /// Right-aligned icon and number showing the profile's total Normal-mode milestones, each with
    /// the same tooltip.
    /// </summary>
    private GuiLayout createTotalMilestonesLayout() {
        GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.AlignRight);
        layout.setMargin(0);
        GuiLabel milestoneCountIcon = new GuiLabel(GlobalResources.getIcon(Icon.Milestone), GuiElementSize.Large);
        milestoneCountIcon.setTooltip(StringList.get("tooltip_milestones"));
        layout.add(new GuiModifier(milestoneCountIcon, GuiSettings.Instance.TextColor, ColorModifierType.Color));
        GuiLabel milestoneCountLabel = new GuiLabel(Profile.Instance.getTotalMilestones(GameModeType.Normal).ToString(), GuiElementSize.VeryLarge, GuiFlags.AlignRight | GuiFlags.AutoSize, float.MaxValue);
        milestoneCountLabel.setTooltip(StringList.get("tooltip_milestones"));
        layout.add(new GuiModifier(milestoneCountLabel, GuiSettings.Instance.TextColor, ColorModifierType.Color));
        return layout; 
    }

    /// <summary>
    /// Button showing a skin texture on a black background, tinted with the text color.
    /// </summary>
    private GuiElement createArrow(SkinTexture skinTexture, VoidCallback callback) {
        GuiSkin skin = GuiManager.Instance.getSkin();
        GuiButton button = new GuiButton(skin.getTexture(skinTexture), "", GuiElementSize.Medium, callback);
        button.setBackground(Texture2D.blackTexture);
        return new GuiModifier(button, GuiSettings.Instance.TextColor, ColorModifierType.Color);
    }

    private ScenarioCategory getCurrentCategory() {
        return mCurrentCategory;
    }

    /// <summary>
    /// Stacks a full-size clickable button under a two-column grid of thumbnail and text, so the
    /// whole entry area reacts to clicks.
    /// </summary>
    private GuiElement createScenarioElement(string scenarioRelativePath, ScenarioMetadata scenarioMetadata, float layoutMargin, bool small) {
        // Name used for completion lookups in the profile.
        string scenarioName = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(scenarioRelativePath));
        Vector2 resizedSize = new Vector2(GuiConstants.getAdjustedSize(EntrySize.x), GuiConstants.getAdjustedSize(EntrySize.y));
        if (small) {
            resizedSize.x = resizedSize.x * 0.5f;
            resizedSize.y = resizedSize.y * 0.666f;
            resizedSize.x = resizedSize.x - (GuiConstants.getMargin() * 0.25f);
        }
        // GetFileNameWithoutExtension removes only the last extension, so the Replace also strips
        // ".scn": "Scenarios/Foo.scn" gives "Foo" before case conversion, and a workshop
        // "foo.scn.xml" gives "foo".
        string scenarioId = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(scenarioRelativePath)).Replace(".scn", "");
        GuiFrameLayout layout = new GuiFrameLayout();
        layout.setMargin(0);
        // The metadata rides along as the callback tag and is cast back in onScenarioSelected.
        GuiButton button = new GuiButton("", GuiElementSize.Medium, onScenarioSelected, scenarioMetadata);
        button.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButton));
        button.setHoverBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButtonHover));
        button.setActiveBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButtonActive));
        // The modifier wrapper is what gets disabled when the scenario is unavailable.
        GuiModifier buttonModifier = new GuiModifier(button, true);
        button.setSize(resizedSize);
        layout.add(buttonModifier);
        GuiGridLayout buttonLayout = new GuiGridLayout(2);
        buttonLayout.setMargin(GuiConstants.getMargin() * (!small ? 1.5f : 1.0f));
        GuiFrameLayout thumbnailFrameLayout = new GuiFrameLayout(GuiFlags.None);
        thumbnailFrameLayout.setMargin(Mathf.Round(GuiConstants.getAdjustedSize(1)));
        thumbnailFrameLayout.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame));
        // The thumbnail fills the entry height minus both margins. Its width is 2.5 times that
        // height for large entries and 1.5 times for small ones.
        float thumbnailHeight = resizedSize.y - (buttonLayout.getOuterMargin() * 2) - (thumbnailFrameLayout.getMargin() * 2);
        GuiImage thumbnailImage = new GuiImage(getThumbnail(scenarioRelativePath), thumbnailHeight * (!small ? 2.5f : 1.5f), thumbnailHeight);
        GuiModifier thumbnailModifier = new GuiModifier(thumbnailImage, true);
        thumbnailImage.setScaleMode(ScaleMode.ScaleAndCrop);
        thumbnailFrameLayout.add(thumbnailModifier);
        buttonLayout.add(thumbnailFrameLayout);
        GuiGridLayout textLayout = new GuiGridLayout(1);
        GuiModifier textModifier = new GuiModifier(textLayout);
        textLayout.setOuterMargin(0);
        if (small) {
            textLayout.setInnerMargin(0);
        }
        string titleId = "scenario_" + scenarioId;
        // A "_short_title" string is used when one exists; otherwise the plain scenario title is
        // used.
        string titleString = !StringList.exists(titleId + "_short_title") ?
            StringList.get(titleId) : StringList.get(titleId + "_short_title");
        GuiLabel title = new GuiLabel(titleString, (small ? GuiElementSize.Medium : GuiElementSize.Large), GuiFlags.AutoSize, float.MaxValue);
        title.setTextColor(GuiSettings.Instance.TextColorBright);
        title.setSkinFont(SkinFont.Title);
        textLayout.add(title);
        if (!small) {
            // Only large entries get the separator line under the title.
            textLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.ScenarioSelectSeparator), GuiConstants.getAdjustedSize(4)));
        }
        string subtitleString = StringList.get("scenario_" + scenarioId + "_subtitle");
        GuiLabel subtitle = new GuiLabel(subtitleString, (small ? GuiElementSize.Small : GuiElementSize.Medium), GuiFlags.AutoSize, float.MaxValue);
        subtitle.setTextColor(GuiSettings.Instance.TextColorDark);
        subtitle.setSkinFont(SkinFont.Title);
        textLayout.add(subtitle);
        string message; 
        string tooltip;
        // message is the inline text and tooltip the hover text; both are empty when available.
        bool available = isAvailable(scenarioMetadata, out message, out tooltip);
        // The milestone row appears only when the metadata lists milestones; if the scenario is
        // locked, the lock message takes its place.
        if (scenarioMetadata.Milestones != null) {
            if (available) {
                textLayout.add(createMilestonesLayout(scenarioId, scenarioMetadata));
            } else {
                textLayout.add(new GuiLabel(message, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue));
            }
        }
        // Locked entries are disabled, get a gray thumbnail and show the reason as a tooltip.
        if (!available) {
            buttonModifier.setEnabled(false);
            textModifier.setEnabled(false);
            thumbnailModifier.setColor(Constants.ColorGray);
            button.setTooltip(tooltip);
        }
        // Normal completion is checked first, so a scenario finished in both modes shows the
        // Normal icon; Hardcore shows only when Normal is not completed.
        if (scenarioMetadata.ShowCompletionIcon && available) {
            Icon completionIcon = Icon.MilestoneLocked;
            string completionTooltip = "tooltip_scenario_not_completed";
            if (Profile.Instance.isCompleted(scenarioName, GameModeType.Normal)) {
                completionIcon = Icon.MilestoneUnlocked;
                completionTooltip = "tooltip_scenario_completed";
            } else if (Profile.Instance.isCompleted(scenarioName, GameModeType.Hardcore)) {
                completionIcon = Icon.MilestoneUnlockedHardcore;
                completionTooltip = "tooltip_scenario_completed_hardcore";
            }
            GuiLabel completionImage = new GuiLabel(GlobalResources.getIcon(completionIcon), GuiElementSize.Large, GuiFlags.None);
            completionImage.setTooltip(StringList.get(completionTooltip));
            textLayout.add(completionImage);
        } else {
            // An empty Large label takes the completion icon's place.
            textLayout.add(new GuiLabel("", GuiElementSize.Large, GuiFlags.None, float.MaxValue));
        }
        buttonLayout.add(textModifier);
        layout.add(buttonLayout);
        layout.setSize(resizedSize);
        return layout;
    }

    /// <summary>
    /// Checks run in order and the first failure wins: "available soon", then a required scenario
    /// not completed in Normal mode, then too few Normal milestones. For example, with
    /// RequiredMilestones 5 and a total of 3, the short text goes inline and the long text into the
    /// tooltip.
    /// </summary>
    private bool isAvailable(ScenarioMetadata metadata, out string message, out string tooltip) {
        if (metadata.Available == ScenarioAvailability.Soon) {
            message = StringList.get("tooltip_available_soon");
            tooltip = message;
            return false;
        } else if (metadata.RequiredScenario != null && !Profile.Instance.isCompleted(metadata.RequiredScenario, GameModeType.Normal)) {
            // The required scenario's display name is looked up through its "scenario_" key.
            message = StringList.get("tooltip_requires_scenario", StringList.get("scenario_" + metadata.RequiredScenario));
            tooltip = message;
            return false;
        } else if (metadata.RequiredMilestones > Profile.Instance.getTotalMilestones(GameModeType.Normal)) {
            message = StringList.get("tooltip_requires_milestones_short", metadata.RequiredMilestones.ToString());
            tooltip = StringList.get("tooltip_requires_milestones", metadata.RequiredMilestones.ToString());
            return false;
        }
        message = "";
        tooltip = "";
        return true;
    }

    /// <summary>
    /// Blank spacer exactly the size of a small entry.
    /// </summary>
    private GuiControl createEmptyScenarioElement() {
        Vector2 resizedSize = new Vector2(GuiConstants.getAdjustedSize(EntrySize.x), GuiConstants.getAdjustedSize(EntrySize.y));
        resizedSize.x = resizedSize.x * 0.5f;
        resizedSize.y = resizedSize.y * 0.666f;
        resizedSize.x = resizedSize.x - (GuiConstants.getMargin() * 0.25f);
        return new GuiSpacing(resizedSize.x, resizedSize.y);
    }

    /// <summary>
    /// Looks for "thumbnail_" plus the case-converted file name beside the scenario:
    /// "Scenarios/Foo.scn" becomes "Scenarios/thumbnail_" plus the converted "Foo". If nothing
    /// loads, a black texture is used.
    /// </summary>
    private Texture2D getThumbnail(string scenarioRelativePath) {
        string scenarioFilename = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(scenarioRelativePath));
        string thumbnailPath = Path.GetDirectoryName(scenarioRelativePath) + "/thumbnail_" + scenarioFilename;
        Texture2D thumbnail = ResourceUtil.tryLoad<Texture2D>(thumbnailPath);
        if (thumbnail == null) {
            thumbnail = Constants.getBlackTexture();
        }
        return thumbnail;
    }

    /// <summary>
    /// Row reading the requires-milestones text, a milestone icon and the required count, all in
    /// button text color.
    /// </summary>
    private GuiLayout createRequiredMilestonesLayout(ScenarioMetadata scenarioMetadata) {
        GuiGridLayout requiredMilestones = new GuiGridLayout(-1);
        requiredMilestones.setOuterMargin(0);
        Color color = GuiSettings.Instance.ButtonTextColor;
        GuiLabel requiresLabel = new GuiLabel(StringList.get("requires_milestones"), GuiElementSize.Medium, GuiFlags.AlignRight | GuiFlags.AutoSize, float.MaxValue);
        requiresLabel.setTextColor(color);
        requiresLabel.setSkinFont(SkinFont.Normal);
        requiredMilestones.add(requiresLabel);
        requiredMilestones.add(new GuiModifier(new GuiLabel(GlobalResources.getIcon(Icon.Milestone), GuiElementSize.Small), color, ColorModifierType.Color));
        GuiLabel milestoneCount = new GuiLabel(scenarioMetadata.RequiredMilestones.ToString(), GuiElementSize.Medium, GuiFlags.AlignRight | GuiFlags.AutoSize, float.MaxValue);
        milestoneCount.setTextColor(color);
        requiredMilestones.add(milestoneCount);
        return requiredMilestones; 
    }

    /// <summary>
    /// One icon per milestone. Hardcore unlock takes precedence over Normal unlock, so this order
    /// is the reverse of the completion icon's.
    /// </summary>
    private GuiLayout createMilestonesLayout(string name, ScenarioMetadata scenarioMetadata) {
        GuiGridLayout milestones = new GuiGridLayout(-1);
        milestones.setOuterMargin(0);
        for (int i = 0; i < scenarioMetadata.Milestones.Length; i++) { 
            string milestone = scenarioMetadata.Milestones[i].Id;
            bool milestoneUnlocked = Profile.Instance.isMilestoneUnlocked(name, milestone, GameModeType.Normal);
            bool milestoneUnlockedHardcore = Profile.Instance.isMilestoneUnlocked(name, milestone, GameModeType.Hardcore);
            Icon icon = Icon.MilestoneLocked;
            string message = "milestone_locked";
            if (milestoneUnlockedHardcore) {
                icon = Icon.MilestoneUnlockedHardcore;
                message = "milestone_unlocked_hardcore";
            } else if (milestoneUnlocked) {
                icon = Icon.MilestoneUnlocked;
                message = "milestone_unlocked"; 
            }
            GuiLabel milestoneImage = new GuiLabel(GlobalResources.getIcon(icon), GuiElementSize.Large, GuiFlags.None);
            // Tooltip has three lines: the milestone name, its description and its lock state.
            milestoneImage.setTooltip(StringList.get("milestone_" + milestone) + "\n" + StringList.get("milestone_" + milestone + "_description") + "\n" + StringList.get(message));
            // Icons are half as wide as they are tall, which keeps the row compact.
            milestoneImage.setWidth(milestoneImage.getHeight() * 0.5f);
            milestones.add(milestoneImage);
        }
        return milestones;
    }

    public override void destroy() {
        // Removes every GUI element, including the panel created in init.
        GuiManager.Instance.clear();
    }

    private void onScenarioSelected(object tag) {
        ScenarioMetadata scenarioMetadata = (ScenarioMetadata) tag;
        // Derives the same id as createScenarioElement so the details screen uses matching string
        // keys; the current category is passed on to it.
        string scenarioId = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(scenarioMetadata.RelativePath)).Replace(".scn", "");
        setState(new TitleStateScenarioDetails(scenarioMetadata.RelativePath, scenarioId, scenarioMetadata, mCurrentCategory));
    }

    public void onBack() {
        setState(new TitleStateMain());
    }

    private void onScenarioCategorySelected(object category) {
        // Only the UI is rebuilt; scenario data loaded in init is reused.
        mCurrentCategory = (ScenarioCategory) category;
        initUi();
    }
    
    private void addBuiltinScenarios(List<string> scenarioList) {
        // List entries are bare names, given the "Scenarios/" prefix and ".scn" suffix here.
        List<string> paths = Deserializer.getPathList("Scenarios/scenario_list");
        for (int i = 0; i < paths.Count; i++) {
            scenarioList.Add("Scenarios/" + paths[i] + ".scn");
        }
    }
    
    private void addWorkshopScenarios(List<string> scenarioList) {
        // A null list means no workshop items, so none are added.
        List<string> items = GameApi.Instance.getWorkshopItems();
        if (items != null) {
            for (int i = 0; i < items.Count; i++) {
                // Directory.GetFiles with a pattern searches only the item's top folder and
                // returns full paths.
                string[] files = Directory.GetFiles(items[i], "*.scn.xml");
                for (int j = 0; j < files.Length; j++) {
                    scenarioList.Add(files[j]);
                }
            }
        }
    }

    /// <summary>
    /// Linear search by group id, with null matching null; returns null when no group matches so
    /// the caller can create one.
    /// </summary>
    private ScenarioGroup findGroup(List<ScenarioGroup> groups, string groupId) {
        for (int i = 0; i < groups.Count; i++) {
            if (groups[i].getGroupId() == groupId) {
                return groups[i];
            }
        }
        return null;
    }


}
}
