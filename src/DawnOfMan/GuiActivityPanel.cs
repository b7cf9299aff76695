/*
 * Builds a panel that sorts every resident into one of three activity groups: tasks, unproductive,
 * or subsisting. Each group gets a heading label above a scrolling grid of resident buttons.
 * createLayout builds the fixed frame once, and refreshCategoryLayouts then fills it with new
 * grids and per-group counts. update() repeats that refresh whenever it is called. Clicking a
 * resident button hides the panel, selects that resident and moves the camera to it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class GuiActivityPanel : GuiInfoPanel {
		/// <summary>
		/// Columns sets how many medium icons getWidth fits across. Rows sets how many icon rows
		/// getHeight shows before a category's scroll area has to scroll.
		/// </summary>
		private const int Columns = 15;
		private const int Rows = 3;

		private enum Category {
			Tasks,
			Subsisting,
			Unproductive,
			/// <summary>
			/// Count is not a real category. It sizes the two arrays below and bounds every loop
			/// over categories, so any new category must be listed before it.
			/// </summary>
			Count
		}

		private GuiGridLayout mMainLayout;
		private GuiScrollLayout[] mCategoryLayout = new GuiScrollLayout[(int)Category.Count];
		private GuiLabel[] mCategoryLabel = new GuiLabel[(int)Category.Count];

		public GuiActivityPanel() {
		}

		protected override GuiLayout createLayout() {
			mMainLayout = createMainLayout();
			mMainLayout.setMargin(0.0f);
			float width = getWidth();
			float height = getHeight();
			for (int i = 0; i < (int)Category.Count; i++){
				Category category = (Category)i;
				// This grid is only a placeholder for the scroll layout. refreshCategoryLayouts at
				// the end of this method replaces it through setElement.
				var layout = new GuiGridLayout(Columns, GuiFlags.None);
				layout.setWidth(width);
				layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

				mCategoryLabel[i] = new GuiLabel(StringList.get("activity_category_" + Util.camelCaseToLowerCase(category.ToString())), GuiElementSize.Medium, GuiFlags.AutoHeight, getWidth());
				mCategoryLabel[i].setTextColor(GuiSettings.Instance.TextColor);

				mCategoryLayout[i] = new GuiScrollLayout(layout, height, GuiFlags.Background);
				mMainLayout.add(mCategoryLabel[i]);
				mMainLayout.add(mCategoryLayout[i]);
				// Spacers go only between categories, so three categories get two spacers and the
				// last grid ends the panel.
				if (i < (int)Category.Count - 1) {
					mMainLayout.add(new GuiSpacing(1.0f, GuiConstants.getMargin()));
				}
			}
			// This call must come after the loop, because it writes into the labels and scroll
			// layouts the loop just created.
			refreshCategoryLayouts();
			return mMainLayout;
		}

		public float getWidth() {
			// Half a margin per icon slot. For example, with a 32 icon and a margin of 8, the
			// width is (32 + 4) * 15 = 540.
			float balancedMargin = GuiConstants.getMargin() * 0.5f;
			return (GuiConstants.getIconSize(GuiElementSize.Medium) + balancedMargin) * Columns;
		}

		public float getHeight() {
			// With the same numbers, the height is (32 + 4) * 3 + 4 = 112: three rows plus one
			// closing half margin.
			float balancedMargin = GuiConstants.getMargin() * 0.5f;
			return (GuiConstants.getIconSize(GuiElementSize.Medium) + balancedMargin) * Rows + balancedMargin;
		}

		/// <summary>
		/// Scans all residents and adds one tinted button for each resident whose category matches.
		/// It counts them in totalMatches. A category with no residents yields an empty grid and a
		/// count of 0.
		/// </summary>
		private GuiGridLayout createCategoryLayout(Category category, out int totalMatches) {
			float width = getWidth();
			var residents = EntityManager.CurrentInstance.getTypeEntities<Resident>();
			int residentCount = residents.Count;
			GuiGridLayout layout = new GuiGridLayout(Columns, GuiFlags.None);
			layout.setWidth(width);
			layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
			totalMatches = 0;
			for (int i = 0; i < residentCount; i++){
				Resident resident = (Resident)residents[i];
				if (getCategory(resident) == category){
					// The resident itself is the click tag, which onClick casts back to Human.
					GuiButton button = new GuiButton(resident.getIcon(), resident.getName() + " (" + resident.getDescription().Trim() + ")", GuiElementSize.Medium, onClick, resident);
					layout.add(new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
					totalMatches++;
				}
			}
			return layout;
		}

		private void refreshCategoryLayouts() {
			for (int i = 0; i < (int)Category.Count; i++){
				Category category = (Category)i;
				int count = 0;

				mCategoryLayout[i].setElement(createCategoryLayout(category, out count));

				// The heading becomes the localized category name plus " x" and the count, for
				// example " x4" for four matching residents.
				mCategoryLabel[i].setText(StringList.get("activity_category_" + Util.camelCaseToLowerCase(category.ToString())) + " x" + count);
			}
		}

		/// <summary>
		/// Every update rebuilds all three grids from the current residents.
		/// </summary>
		public override void update() {
			refreshCategoryLayouts();
		}

		public GuiGridLayout createMainLayout() {
			GuiGridLayout mainLayout = new GuiGridLayout(1, GuiFlags.None);
			return mainLayout;
		}

		public void onClick(object obj) {
			setVisible(false);
			Human human = (Human)obj;
			Selection.CurrentInstance.select(human);
			GameCamera.CurrentInstance.focus(human.getPosition());
		}

		/// <summary>
		/// Order decides overlaps: a resident who passes isPerformingTasks lands in Tasks even if
		/// also unproductive. Anyone matching neither check falls back to Subsisting.
		/// </summary>
		private Category getCategory(Human human) {
			if (isPerformingTasks(human)) {
				return Category.Tasks;
			}
			if (human.isUnproductive()) {
				return Category.Unproductive;
			}
			return Category.Subsisting;
		}

		/// <summary>
		/// Returns true for recovering, cooking, inactive residents, or those targeting a structure
		/// flagged as shelter. Otherwise it returns false.
		/// </summary>
		private bool isSubsisting(Human human) {
			if (human.isRecovering()) {
				return true;
			}
			if (human.isCooking()) {
				return true;
			}
			if (!human.isActive()) { // Sleeping. Dead resident can also be considered subsisting.
				return true;
			}
			Structure structure = human.getTargetEntity() as Structure;
			if (structure != null && structure.hasAnyFlag(EntityFlags.Shelter)) { // Residents sheltering in structures.
				return true;
			}
			return false;
		}

		/// <summary>
		/// The checks, in order: an assigned task, a resource target, moving while carrying a
		/// resource, or heading to a storage structure. Any one of them is enough.
		/// </summary>
		private bool isPerformingTasks(Human human) {
			if (human.getTask() != null) {
				return true;
			}
			if (human.getTargetEntity() is Resource) { // Residents targeting a resource that isn't assigned to a task.
				return true;
			}
			if (human.isMoving() && human.isCarrying(SlotType.Resource)) { // Residents carrying resources somewhere
				return true;
			}
			Structure structure = human.getTargetEntity() as Structure;
			if (structure != null && structure.hasAnyFlag(EntityFlags.Storage)) { // Residents going somewhere to get/deposit stuff.
				return true;
			}
			return false;
		}

		public override string getTitle() {
			return StringList.get("activity");
		}
		
		public override Texture2D getIcon() {
			return GlobalResources.getIcon(Icon.Activity);
		}
		
		public override GameAction getGameAction() {
			return GameAction.OpenPanelActivity;
		}
	}
}
