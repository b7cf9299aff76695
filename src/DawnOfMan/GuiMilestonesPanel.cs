/*
 * Builds the milestones info panel: a two-column grid with one labelled icon per scenario
 * milestone, in index order. A milestone that MilestoneManager reports as unlocked shows the
 * hardcore or basic progress icon, depending on the game mode. A locked milestone shows the locked
 * icon. Titles and tooltips are looked up as "milestone_" plus the milestone id, the tooltip
 * adding "_description".
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiMilestonesPanel : GuiInfoPanel
	{
		private GuiGridLayout mMainLayout;

		protected override GuiLayout createLayout()
		{
			mMainLayout = new GuiGridLayout(1, GuiFlags.None);
			populateLayout();
			return mMainLayout;
		}
		
		/// <summary>
		/// Clears and refills mMainLayout, so calling it again reflects milestones unlocked since
		/// the last build.
		/// </summary>
		public void populateLayout()
		{
			mMainLayout.clear();
			mMainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			mMainLayout.setInnerMargin(0);
			GuiGridLayout gridLayout = new GuiGridLayout(2, GuiFlags.None);
			gridLayout.setOuterMargin(0);
			Scenario scenario = Scenario.CurrentInstance;
			int milestoneCount = scenario.getMilestoneCount();
			for (int milestoneIndex = 0; milestoneIndex < milestoneCount; milestoneIndex++)
			{
				gridLayout.add(createMilestoneLayout(milestoneIndex));
			}
			mMainLayout.add(gridLayout);
		}

		private GuiLayout createMilestoneLayout(int milestoneIndex)
		{
			Scenario scenario = Scenario.CurrentInstance;
			Milestone milestone = scenario.getMilestone(milestoneIndex);
			Icon icon;
			if (MilestoneManager.CurrentInstance.isMilestoneUnlocked(milestone))
			{
				icon = GameModeManager.CurrentInstance.getGameModeType() == GameModeType.Hardcore ? Icon.ProgressHardcore : Icon.ProgressBasic;
			}
			else
			{
				icon = Icon.ProgressLocked;
			}
			
			// Each milestone gets its own two-column layout holding the single label.
			GuiGridLayout layout = new GuiGridLayout(2, GuiFlags.None);
			layout.setOuterMargin(0);
			GuiLabel label = new GuiLabel(GlobalResources.getIcon(icon), StringList.get("milestone_" + milestone.getId()), GuiElementSize.Large, GuiFlags.Shadow | GuiFlags.CenterHorizontally);
			label.setTooltip(StringList.get("milestone_" + milestone.getId() + "_description"));
			label.setTextColor(GuiSettings.Instance.TextColor);
			// The label is Large for the icon, but its text uses the Medium font size.
			label.setFontSize(GuiConstants.getFontSize(GuiElementSize.Medium));
			layout.add(label);
			return layout;
		}
		
		public override string getTitle()
		{
			return StringList.get("panel_milestones");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Milestone);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelMilestones;
		}
	}
}
