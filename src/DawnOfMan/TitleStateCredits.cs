/*
 * Builds a scrolling credits screen. init stacks a title, a subtitle and one block of localized
 * names per category into a single column, wraps that column in an offset layout and shows it in a
 * panel with no background. Each frame, update lowers the vertical offset and, once the column has
 * travelled its full range, resets it to the start, so the roll loops. Any key press or mouse
 * click returns to the main menu. init must run before update, because update reads the offset
 * layout that init creates.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TitleStateCredits : TitleState
	{
		/// <summary>
		/// Current scroll offset. It starts at half of (column height + screen height) and
		/// decreases toward the negative of that value.
		/// </summary>
		private Vector2 mOffset;
		private GuiOffsetLayout mOffsetLayout;
		/// <summary>
		/// Scroll speed in pixels per second on a screen 1080 pixels high; update scales it by the
		/// actual screen height.
		/// </summary>
		private const float Speed = 30.0f;
		
		public TitleStateCredits() {
		}
		
		public override void init() {

			// create layout
			GuiGridLayout gridLayout = new GuiGridLayout(1);
		
			// credits
			GuiGridLayout centerGridLayout = new GuiGridLayout(1, GuiFlags.None);
			
			// title
			GuiLabel titleLabel = new GuiLabel(StringList.get("credits_title"), GuiElementSize.VeryLarge, GuiFlags.Shadow);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			centerGridLayout.add(titleLabel);
			
			// subtitle
			GuiLabel subtitleLabel = new GuiLabel(StringList.get("credits_subtitle"), GuiElementSize.Large, GuiFlags.Shadow);
			subtitleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			centerGridLayout.add(subtitleLabel);
		
			// spacing
			centerGridLayout.add(new GuiSpacing(1.0f, GuiConstants.getIconSize(GuiElementSize.Medium)));

			// add roll
			addCategory(centerGridLayout, "design_and_programming", "person_a");
			addCategory(centerGridLayout, "art", "person_b");
			addCategory(centerGridLayout, "sound_and_music", "person_c");
            addCategory(centerGridLayout, "3d_art", new string[] { "person_d", "person_e", "person_f" });
            addCategory(centerGridLayout, "animation", "person_g");
			addCategory(centerGridLayout, "ui_art", "person_h");
			addCategory(centerGridLayout, "testing_and_design", "person_i");
			
			// Half the column height plus half the screen height is the starting offset. For
			// example, a 2000-high column on a 1080-high screen starts at 1540, and update wraps
			// it when it drops below -1540.
			mOffset = new Vector2(0.0f, (centerGridLayout.getHeight() + Screen.height) / 2.0f);
			mOffsetLayout = new GuiOffsetLayout(centerGridLayout, mOffset);
			gridLayout.add(mOffsetLayout);
			
			// create panel
			Singleton<GuiManager>.Instance.createPanel(gridLayout, AlignmentFlags.None, GuiPanelFlags.NoBackground);
		}

		/// <summary>
		/// Single-name overload: wraps the id in a one-element array and calls the array version,
		/// so both overloads produce identical layout.
		/// </summary>
		private void addCategory(GuiLayout layout, string categoryId, string personId) {

			string[] peopleIds = new string[] { personId };
			addCategory(layout, categoryId, peopleIds);
		}

		/// <summary>
		/// Adds a heading, one label per person id and a trailing margin spacer. The string keys
		/// are built by prefixing the ids, so every id needs a matching credits_category_ or
		/// credits_people_ entry.
		/// </summary>
		private void addCategory(GuiLayout layout, string categoryId, string[] peopleIds) {

			// add category
			GuiLabel label = new GuiLabel(StringList.get("credits_category_" + categoryId), GuiElementSize.Large, GuiFlags.Shadow);
			label.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(label);

			// add people
			for (int i = 0; i < peopleIds.Length; i++) {
				GuiLabel peopleLabel = new GuiLabel(StringList.get("credits_people_" + peopleIds[i]), GuiElementSize.Large, GuiFlags.Shadow);
				peopleLabel.setSkinFont(SkinFont.Title);
				peopleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
				layout.add(peopleLabel);
			}

			// add spacing
			layout.add(new GuiSpacing(1.0f, GuiConstants.getMargin()));
		}
		
		public override void update(float timeStep) {
			// Scaling by Screen.height / 1080 keeps the roll's duration the same at every
			// resolution. At 2160 pixels high the offset drops by 60 per second instead of 30.
			mOffset.y -= timeStep * Speed * Screen.height / 1080.0f;
			
			// When the offset passes the negative of its starting value, it jumps back to that
			// start and the roll repeats. The height is read again here rather than taken from
			// init.
			if (mOffset.y < -(mOffsetLayout.getHeight() + Screen.height) / 2.0f) {
				mOffset.y = (mOffsetLayout.getHeight() + Screen.height) / 2.0f;
			}
			mOffsetLayout.setOffset(mOffset);
		}
		
		/// <summary>
		/// Both checks run on every GUI event, so any key or any mouse button leaves the credits.
		/// </summary>
		public override void onGui() {
			if (Event.current.type == EventType.KeyDown) {
				onBack();
			}

			if (Event.current.type == EventType.MouseDown) {
				onBack();
			}
		}
				
		/// <summary>
		/// Removes the panels that init created through the GUI manager before the next state
		/// builds its own.
		/// </summary>
		public override void destroy() {
			Singleton<GuiManager>.Instance.clear();
		}
		
		public void onBack() {

			// set state
			setState(new TitleStateMain());
		}
	}
}
