/*
 * Builds the defense panel: a two-column grid with titles over a group of alert-level toggle
 * buttons and a group of open/close gate buttons. Alert buttons are stored by the integer value of
 * their level, and both their click and toggle callbacks lead to onAlert. onAlert clears every
 * toggle, sets the chosen one and passes the level to the current SettlementManager. Gate buttons
 * call the settlement directly. createLayout must run before populateLayout, because it creates
 * the grid that populateLayout clears and fills.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class GuiDefensePanel : GuiInfoPanel
	{
		private GuiGridLayout mMainLayout;
		/// <summary>
		/// Indexed by (int)AlertLevel, so the two levels added in populateLayout must cast to 0 and
		/// 1. onAlert walks every slot, so both slots must be filled before a click.
		/// </summary>
		private GuiButtonToggle[] mAlertButtons = new GuiButtonToggle[2];

		public GuiDefensePanel()
		{
		}

		protected override GuiLayout createLayout()
		{
			// Two columns, so the four adds in populateLayout put both titles on the first row and
			// the alert and gate groups under their titles.
			mMainLayout = new GuiGridLayout(2, GuiFlags.None);
			mMainLayout.setOuterMargin(0);

			populateLayout();

			return mMainLayout;
		}

		public void populateLayout()
		{
			// Clearing lets populateLayout be rerun; createAlertButton then overwrites the array
			// slots, so onAlert acts on the new buttons.
			mMainLayout.clear();
			mMainLayout.setInnerMargin(0);

			GuiGridLayout alertLevelLayout = new GuiGridLayout(-1, GuiFlags.None);
			alertLevelLayout.add(createAlertButton(AlertLevel.NoAlert, Icon.AlertLevelNoAlert));
			alertLevelLayout.add(createAlertButton(AlertLevel.Alert, Icon.AlertLevelAlert));
			alertLevelLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

			GuiGridLayout gateLayout = new GuiGridLayout(-1, GuiFlags.None);
			gateLayout.add(createGateButton(GlobalResources.getIcon(Icon.OpenGates), StringList.get("tooltip_open_all_gates"), openGates));
			gateLayout.add(createGateButton(GlobalResources.getIcon(Icon.CloseGates), StringList.get("tooltip_close_all_gates"), closeGates));
			gateLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

			// Add order matters in the two-column grid: titles first, then the groups in the same
			// left-to-right order.
			mMainLayout.add(createTitleLabel(StringList.get("defense_alert_level")));
			mMainLayout.add(createTitleLabel(StringList.get("defense_gates")));
			mMainLayout.add(alertLevelLayout);
			mMainLayout.add(gateLayout);
		}

		private GuiElement createGateButton(Texture2D icon, string text, VoidCallback callback)
		{
			return new GuiModifier(
				new GuiButton(icon, text, GuiElementSize.Medium, callback),
				GuiSettings.Instance.ButtonIconColor,
				ColorModifierType.ContentColor);
		}

		private GuiLabel createTitleLabel(String str)
		{
			GuiLabel label = new GuiLabel(str, GuiElementSize.Medium);
			label.setTextColor(GuiSettings.Instance.TextColor);
			return label;
		}


		/// <summary>
		/// The tooltip key is "tooltip_" plus the enum name after Util.camelCaseToLowerCase.
		/// alertLevel is the parameter for both the click callback and the toggle callback.
		/// </summary>
		private GuiElement createAlertButton(AlertLevel alertLevel, Icon icon)
		{
			GuiButtonToggle button = new GuiButtonToggle(
				GlobalResources.getIcon(icon),
				StringList.get("tooltip_" + Util.camelCaseToLowerCase(alertLevel.ToString())),
				GuiElementSize.Medium,
				new VoidParameterCallback(onAlert),
				alertLevel);
			mAlertButtons[(int)alertLevel] = button;
			button.setToggleCallback(new ToggleCallback(onToggle), alertLevel);

			// Selects the button that matches the settlement's current level, so the panel opens
			// showing the active level.
			if (SettlementManager.CurrentInstance.getAlertLevel() == alertLevel)
			{
				button.setValue(true);
			}

			return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
		}

		/// <summary>
		/// parameter is the boxed AlertLevel given in createAlertButton. Clearing all toggles
		/// before setting one gives radio-button behaviour.
		/// </summary>
		private void onAlert(object parameter)
		{
			for (int i = 0; i < mAlertButtons.Length; ++i)
			{
				mAlertButtons[i].setValue(false);
			}
			mAlertButtons[(int)parameter].setValue(true);
			SettlementManager.CurrentInstance.setAlertLevel((AlertLevel)parameter);
		}

		/// <summary>
		/// active is ignored: turning a selected button off still reselects it through onAlert, so
		/// one level always stays selected.
		/// </summary>
		private void onToggle(object tag, bool active)
		{
			onAlert(tag);
		}

		private void openGates()
		{
			SettlementManager.CurrentInstance.setGatesOpen(true);
		}

		private void closeGates()
		{
			SettlementManager.CurrentInstance.setGatesOpen(false);
		}

		public override string getTitle()
		{
			return StringList.get("panel_defense");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Defense);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelDefense;
		}

	}
}
