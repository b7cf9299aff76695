/*
 * Builds the achievements screen from a one-column outer grid that holds a three-column grid of
 * achievement cards and a back button, all placed in a titled panel. Each card asks GameApi
 * whether the achievement is unlocked and uses the answer to pick its icon and how its text is
 * wrapped. Destroying the state clears the GUI, and the back button switches to the main title
 * state.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Title state representing the UI element where achievements are displayed.
    /// </summary>
    public class TitleStateAchievements : TitleState
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TitleStateAchievements()
        {
        }

        /// <summary>
        /// Initializes the title state.
        /// </summary>
        public override void init()
        {
            GuiGridLayout outerLayout = new GuiGridLayout(1);
            // Cards fill the rows left to right in achievement index order, so 7 achievements give
            // rows of 3, 3 and 1.
            GuiGridLayout innerLayout = new GuiGridLayout(3);  // number of columns
            innerLayout.setOuterMargin(0.0f);

            AchievementManager achievementManager = AchievementManager.Instance;
            int achievementCount = achievementManager.getAchievementCount();
            // With zero achievements the inner grid stays empty and the panel shows only the back
            // button.
            for (int i = 0; i < achievementCount; ++i)
            {
                innerLayout.add(createAchievementLayout(achievementManager.getAchievement(i)));
            }

            outerLayout.add(innerLayout);
            outerLayout.add(GuiUtil.createBackButton(new VoidCallback(onBack)));

            GuiPanel panel = GuiManager.Instance.createPanel(outerLayout, StringList.get("menu_achievements"));
            panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
            panel.setTitleColor(GuiSettings.Instance.TextColorTitles);
        }

        /// <summary>
        /// Creates the achievement layout element.
        /// </summary>
        /// <param name="achievement">The achievement.</param>
        /// <returns>The achievement layout element.</returns>
        private GuiElement createAchievementLayout(Achievement achievement)
        {
            bool unlocked = GameApi.Instance.isAchievementUnlocked(achievement.getId());

            // The suffix is added to the icon path, so each achievement needs both an
            // icon_achievement_<id> and an icon_achievement_<id>_locked texture.
            string postfix = !unlocked ? "_locked" : string.Empty;

            GuiGridLayout layout = new GuiGridLayout(2);  // number of columns
            // The icon goes in the card's first column, and the name and description stack in the
            // second.
            layout.add(new GuiImage(ResourceUtil.load<Texture2D>("Main/Achievements/Icons/icon_achievement_" + achievement.getId() + postfix), GuiElementSize.Large));

            layout.setOuterMargin(GuiConstants.getMargin());
            layout.setInnerMargin(GuiConstants.getMargin());
            layout.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.BoxLayout), BackgroundType.Mosaic);

            GuiGridLayout innerLayout = new GuiGridLayout(1);
            innerLayout.setMargin(0);

            GuiLabel labelName = new GuiLabel(achievement.getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
            labelName.setSkinFont(SkinFont.Title);
            labelName.setTextColor(GuiSettings.Instance.TextColor);
            innerLayout.add(labelName);

            GuiLabel labelDescription = new GuiLabel(achievement.getDescription(), GuiElementSize.VerySmall);
            // Sizing from Screen.height keeps the description at 30% by 3.5% of the screen height
            // at any resolution.
            labelDescription.setSize(Screen.height * 0.3f, Screen.height * 0.035f);
            labelDescription.setTextColor(GuiSettings.Instance.TextColorDark);
            innerLayout.add(labelDescription);

            if (unlocked)
            {
                layout.add(innerLayout);
            }
            else
            {
                // add modifier for opaqueness
                layout.add(new GuiModifier(innerLayout, false));
            }

            return layout;
        }

        /// <summary>
        /// Destroys the title state.
        /// </summary>
        public override void destroy()
        {
            // This clears everything GuiManager holds, not only the panel built in init.
            GuiManager.Instance.clear();
        }

        /// <summary>
        /// On back button pressed.
        /// </summary>
        public void onBack()
        {
            // setState passes through mGameStateTitle, so setGameStateTitle must have been called
            // before the back button is used.
            setState(new TitleStateMain());
        }
    }
}
