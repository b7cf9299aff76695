/*
 * Shows one toggle button per variable tracked by ChartsManager, above a chart that plots the
 * selected variable's values. populateLayout rebuilds everything. onVariable stores the chosen
 * index, redraws the chart and turns on only the matching toggle. The chart pulls its data through
 * getCurrentValues, and mCurrentVariable keeps the selection across rebuilds.
 */
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan {
	public class GuiChartsPanel : GuiInfoPanel {
		private GuiChart mChart;
		private GuiGridLayout mMainLayout;
		private List<GuiButtonToggle> mToggles = new List<GuiButtonToggle>();
		private int mCurrentVariable = 0;

		public GuiChartsPanel() {

		}

		protected override GuiLayout createLayout() {
			mMainLayout = new GuiGridLayout(1, GuiFlags.None);
			populateLayout();
			return mMainLayout;
		}

		public void populateLayout(){
			mMainLayout.clear();
			mMainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic );
			mMainLayout.setInnerMargin(0.0f);

			var cm = ChartsManager.CurrentInstance;

			mToggles.Clear();

			GuiGridLayout buttonsLayout = new GuiGridLayout(-1, GuiFlags.None);
			buttonsLayout.setOuterMargin(GuiConstants.getMargin());
			int count = cm.getTrackedVariableCount();
			for (int i = 0; i < count; i++){
				TrackedVariable variable = cm.getTrackedVariable(i);
				// The tag is the loop index i, and toggles are added in the same order, so
				// mToggles[i] always matches tracked variable i.
				GuiButtonToggle button = new GuiButtonToggle(variable.getIcon(), variable.getName(), GuiElementSize.Small, onVariable, i, 0.0f, GuiFlags.LeftClickToggle);
				mToggles.Add(button);
				GuiElement element = button;
				if(!variable.isColorIcon()){
					// Only non-color icons get tinted. mToggles holds the inner button, so
					// setValue reaches it either way.
					element = new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
				}
				buttonsLayout.add(element);
			}
			mMainLayout.add(buttonsLayout);

			GuiGridLayout chartLayout = new GuiGridLayout(-1, GuiFlags.None);
			chartLayout.setOuterMargin(GuiConstants.getMargin());
			// The chart is sized from screen height: at 1080 pixels it is 972 wide and 486 tall.
			mChart = new GuiChart(new UnityEngine.Vector2(UnityEngine.Screen.height * 0.9f, UnityEngine.Screen.height * 0.45f), getCurrentValues);
			// This call must come after mChart exists, since onVariable refreshes it. It also
			// reapplies the remembered selection to the new toggles.
			onVariable(mCurrentVariable);
			chartLayout.add(mChart);
			mMainLayout.add(chartLayout);

		}

		private void onVariable(object parameter){
			mCurrentVariable = (int)parameter;
			mChart.refresh();
			for (int i = 0; i < mToggles.Count; i++){
				// If mCurrentVariable is beyond the toggle count, no toggle ends up on.
				mToggles[i].setValue(mCurrentVariable == i);
			}
		}

		private int[] getCurrentValues() {
			return ChartsManager.CurrentInstance.getTrackedVariableValues(mCurrentVariable).ToArray();
		}

		public override string getTitle() {
			return StringList.get("charts");
		}
		
		public override UnityEngine.Texture2D getIcon() {
			return GlobalResources.getIcon(Icon.Charts);
		}
		
		public override GameAction getGameAction() {
			return GameAction.OpenPanelCharts;
		}
	}
}
