/*
 * Builds a two-column GUI panel that lists each goal's localized text beside a completed or
 * pending label, with an optional hint row at the bottom, and registers the panel with GuiManager.
 * destroy removes that panel again.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiGoalsPanel
	{
		public GuiGoalsPanel(List<GoalData> goals, string hintId)
		{
			// Two columns means each goal must add exactly two elements, or every following label
			// would shift into the wrong column.
			var layout = new GuiGridLayout(2);
			layout.setOuterMargin(GuiConstants.getMargin());

			for (int i = 0; i < goals.Count; i++)
			{
				// The string key is "goal_" plus the goal's id, and StringReplacer then fills in
				// placeholders in the text using every replacement flag.
				string goalString = StringReplacer.replace(StringList.get("goal_" + goals[i].Goal.Value.getId()), ReplacementFlags.All);
				var goalLabel = new GuiLabel(goalString, GuiElementSize.Small, GuiFlags.HorizontalExpand);
				goalLabel.setTextColor(GuiSettings.Instance.TextColor);
				layout.add(goalLabel);

				if (goals[i].Goal.Value.hasToShowStatus())
				{
					if (goals[i].Completed)
					{
						var completeLabel = new GuiLabel(StringList.get("goal_completed"), GuiElementSize.Small);
						completeLabel.setTextColor(GuiSettings.Instance.TextColorBright);
						completeLabel.setSkinFont(SkinFont.Bold);
						completeLabel.setAlignment(TextAnchor.UpperCenter);
						layout.add(completeLabel);
					}
					else
					{
						var pendingLabel = new GuiLabel(StringList.get("goal_pending"), GuiElementSize.Small);
						pendingLabel.setTextColor(GuiSettings.Instance.TextColor);
						pendingLabel.setSkinFont(SkinFont.Bold);
						pendingLabel.setAlignment(TextAnchor.UpperCenter);
						layout.add(pendingLabel);
					}
				}
				else
				{
					// A zero-size spacing fills the status cell, so the next goal's label still
					// starts a new row.
					layout.add(new GuiSpacing(0f));
				}
			}

			if (hintId != null)
			{
				// The hint key is used as passed, without the "goal_" prefix, and is added after
				// all goal rows.
				string hintString = StringReplacer.replace(StringList.get(hintId), ReplacementFlags.All);
				var hintLabel = new GuiLabel(hintString, GuiElementSize.Small, GuiFlags.HorizontalExpand);
				hintLabel.setTextColor(GuiSettings.Instance.TextColor);
				layout.add(hintLabel);
			}
			mPanel = GuiManager.Instance.createPanel(layout, AlignmentFlags.Top, GuiPanelFlags.SmallTexture);
		}

		public void destroy()
		{
			GuiManager.Instance.removePanel(mPanel);
			mPanel = null;
		}

		private GuiPanel mPanel;
	} // End of class GuiGoalsPanel
} // End of DawnOfMan
