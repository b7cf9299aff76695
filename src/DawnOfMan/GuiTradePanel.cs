/*
 * Runs a modal barter dialog between a trader and the settlement. init sets up four working lists:
 * trader stock, trader offer, settlement offer and settlement stock. It also pauses time and opens
 * the panel. Each click moves goods between a stock list and its paired offer list, then rebuilds
 * the whole layout. This recomputes both offer values and whether OK is enabled. OK hands both
 * offers to SettlementManager.performTrade and removes the panel. Closing the panel clears the
 * lists and unpauses time.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class GuiTradePanel {
		/// <summary>
		/// With shift held, a click moves up to this many units instead of one.
		/// </summary>
		private const int BulkAmount = 10;

		/// <summary>
		/// Stock lists start from clone() of the trader's and the settlement's products, and offer
		/// lists start empty. Clicks only ever move amounts between a stock and its offer list.
		/// </summary>
		private EntityAmounts mTraderStock;
		private EntityAmounts mTraderTrade;
		private EntityAmounts mSettlementTrade;
		private EntityAmounts mSettlementStock;
		private GuiScrollLayout mTraderStockLayout;
		private GuiScrollLayout mTraderTradeLayout;
		private GuiScrollLayout mSettlementStockLayout;
		private GuiScrollLayout mSettlementTradeLayout;
		private Trader mTrader;
		private GuiGridLayout mMainLayout;
		private GuiPanel mPanel;

		public GuiTradePanel() {
		}

		/// <summary>
		/// The layout is filled before createPanel because the panel is built around mMainLayout.
		/// Time stays paused until onClose runs.
		/// </summary>
		public void init(Trader trader, EntityAmounts settlementProducts) {
			mTrader = trader;
			mMainLayout = new GuiGridLayout(1, GuiFlags.None);
			mTraderStock = trader.getTradeProducts().clone();
			mTraderTrade = new EntityAmounts();
			mSettlementStock = settlementProducts.clone();
			mSettlementTrade = new EntityAmounts();
			refreshLayout();
			mPanel = Singleton<GuiManager>.Instance.createPanel(mMainLayout, StringList.get("trade"), AlignmentFlags.None, GuiPanelFlags.CloseButton | GuiPanelFlags.Modal);
			mPanel.setOnCloseCallback(onClose);
			mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
			mPanel.setCloseButtonColor(GuiSettings.Instance.ButtonIconColor);
			TimeManager.CurrentInstance.realPause();
		}

		/// <summary>
		/// Rebuilds all content from scratch in a fixed order: trader info, the four product areas
		/// with values, then OK. Every click handler calls this method.
		/// </summary>
		private void refreshLayout() {				
			mMainLayout.clear();

			Color col = GuiSettings.Instance.TextColor;

			// Add trader name.
			mMainLayout.add(new GuiModifier(new GuiLabel(mTrader.getIcon(), mTrader.getName(), GuiElementSize.Medium, GuiFlags.AutoSize), col, ColorModifierType.Color));
			string commissionText = StringList.get("trade_commission") + ": " + StringList.get("commission_" + Util.camelCaseToLowerCase(mTrader.getCommission().ToString()));
			mMainLayout.add(new GuiModifier(new GuiLabel(commissionText, GuiElementSize.Small, GuiFlags.AutoSize), col, ColorModifierType.Color));

			// Add trader stock.
			addTitle(mMainLayout, "trader_stock");
			mTraderStockLayout = createProductsLayout(mTraderStock, onTraderStockClick, mTraderStockLayout);
			mMainLayout.add(mTraderStockLayout);

			// Add trade for trader.
			addTitle(mMainLayout, "trader_trade");
			mTraderTradeLayout = createProductsLayout(mTraderTrade, onTraderTradeClick, mTraderTradeLayout);
			mMainLayout.add(mTraderTradeLayout);
			// The trader's value includes the commission, while the settlement's value below uses
			// 0.
			int valueForTrader = calculateTradeValue(mTraderTrade, mTrader.getCommissionValue());
			string tradeValueText = StringList.get("trade_value") + ": " + valueForTrader;
			mMainLayout.add(createTradeValueLabel(tradeValueText, StringList.get("trade_including_commission")));

			// Add trade for settlement.
			addTitle(mMainLayout, "settlement_trade");
			mSettlementTradeLayout = createProductsLayout(mSettlementTrade, onSettlementTradeClick, mSettlementTradeLayout);
			mMainLayout.add(mSettlementTradeLayout);
			int valueForSettlement = calculateTradeValue(mSettlementTrade, 0.0f);
			mMainLayout.add(createTradeValueLabel(StringList.get("trade_value") + ": " + valueForSettlement));

			// Add settlement stock.
			addTitle(mMainLayout, "settlement_stock");
			mSettlementStockLayout = createProductsLayout(mSettlementStock, onSettlementStockClick, mSettlementStockLayout);
			mMainLayout.add(mSettlementStockLayout);

			// Add ok button.
			mMainLayout.add(new GuiSpacing(1.0f, GuiConstants.getMargin()));
			GuiButton okButton = new GuiButton(StringList.get("ok"), GuiElementSize.Medium, onOk, 0.0f, GuiFlags.CenterHorizontally);
			// OK is enabled only when both sides offer something and the trader's commissioned
			// value does not exceed the settlement's. For example, 42 against 50 passes, while 55
			// against 50 or an empty side does not.
			GuiModifier modOkButton = new GuiModifier(okButton, valueForTrader > 0 && valueForSettlement > 0 && valueForTrader <= valueForSettlement);
			modOkButton.setColor(col);
			modOkButton.setColorModifierType(ColorModifierType.ContentColor);
			mMainLayout.add(modOkButton);
		}

		private GuiLabel createTradeValueLabel(string text, string tooltip = null, GuiElementSize size = GuiElementSize.Medium) {
			Color col = GuiSettings.Instance.TextColor;
			GuiLabel label = new GuiLabel(text, size, GuiFlags.HorizontalCenter | GuiFlags.AutoSize, float.MaxValue);
			label.setTextColor(col);
			if (label != null) {
				label.setTooltip(tooltip);
			}
			return label;
		}

		private void addTitle(GuiGridLayout mainLayout, string id) {
	
			GuiLabel label = new GuiLabel(StringList.get(id), GuiElementSize.Medium, GuiFlags.AutoHeight | GuiFlags.HorizontalLeft, getLayoutWidth());
			label.setTextColor(GuiSettings.Instance.TextColorBright);
			mainLayout.add(label);
		}

		/// <summary>
		/// Lays out six products per row. An empty list shows a "no_items" label instead.
		/// </summary>
		private GuiScrollLayout createProductsLayout(EntityAmounts amounts, VoidParameterCallback callback, GuiScrollLayout previousScrollLayout) {
			GuiGridLayout gridProducts = new GuiGridLayout(6, GuiFlags.Background);
			gridProducts.setOuterMargin(GuiConstants.getMargin());
			gridProducts.setInnerMargin(0.0f);
			int count = amounts.getEntryCount();
			if (count > 0) {
				for (int i = 0; i < count; ++i) {
					gridProducts.add(createProductLayout(amounts.getEntry(i), callback));
				}
			} else {
				GuiLabel label = new GuiLabel(StringList.get("no_items"), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
				label.setTextColor(GuiSettings.Instance.TextColorDark);
				gridProducts.add(label);
			}
			gridProducts.setWidth(getLayoutWidth());
			float height = getLayoutHeight();
			// Pads short grids up to the three-row scroll height so the area never shrinks.
			if (gridProducts.getHeight() < height) {
				gridProducts.setHeight(height);
			}
			// The first call creates the scroll layout, and later calls swap its content, so each
			// field keeps one scroll layout object across refreshes.
			if (previousScrollLayout == null) {
				previousScrollLayout = new GuiScrollLayout(gridProducts, height, GuiFlags.None);
			} else {
				previousScrollLayout.setElement(gridProducts);
			}
			return previousScrollLayout;
		}

		private GuiLayout createProductLayout(EntityAmount amount, VoidParameterCallback callback) {
			EntityType entityType = amount.getEntityType();
			GuiGridLayout gridLayout = new GuiGridLayout(-1, GuiFlags.None);
			float width = getProductWidth();
			float margin = GuiConstants.getMargin();
			gridLayout.setOuterMargin(0);
			gridLayout.setInnerMargin(margin);
			// The entity type is the click tag, which the click handlers cast back.
			GuiButton button = new GuiButton(entityType.getIcon(), StringList.get("tooltip_resource_trade", entityType.getName(), getTradeValue(entityType).ToString()), GuiElementSize.VerySmall, callback, entityType);
			GuiLabel label = new GuiLabel(amount.getAmount().ToString(), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
			label.setTextColor(GuiSettings.Instance.TextColor);
			// The amount label takes whatever cell width the button and one margin leave.
			label.setWidth(width - button.getWidth() - margin);
			// Animal entries tint both the button and the amount with ButtonIconColor, while other
			// entries are added untinted.
			if (amount.getEntityType() is AnimalType) {
				gridLayout.add(new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
				gridLayout.add(new GuiModifier(label, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
			} else {
				gridLayout.add(button);
				gridLayout.add(label);
			}
			return gridLayout;
		}

		private void onOk() {
			SettlementManager.CurrentInstance.performTrade(mTrader, mTraderTrade, mSettlementTrade);
			Singleton<GuiManager>.Instance.removePanel(mPanel);
			mTrader.onTradeCompleted();
		}

		private void onTraderStockClick(object tag) {
			EntityType entityType = (EntityType)tag;
			// Shift moves at most BulkAmount units. For example, a stock of 4 moves all 4, and a
			// stock of 25 moves 10.
			int amount = isShiftHeld() ? Mathf.Min(mTraderStock.getAmount(entityType), BulkAmount) : 1;
			mTraderStock.remove(entityType, amount);
			mTraderTrade.add(entityType, amount);
			refreshLayout();
		}

		private void onTraderTradeClick(object tag) {
			EntityType entityType = (EntityType)tag;
			int amount = isShiftHeld() ? Mathf.Min(mTraderTrade.getAmount(entityType), BulkAmount) : 1;
			mTraderTrade.remove(entityType, amount);
			mTraderStock.add(entityType, amount);
			refreshLayout();
		}

		private void onSettlementStockClick(object tag) {
			EntityType entityType = (EntityType)tag;
			int amount = isShiftHeld() ? Mathf.Min(mSettlementStock.getAmount(entityType), BulkAmount) : 1;
			mSettlementStock.remove(entityType, amount);
			mSettlementTrade.add(entityType, amount);
			refreshLayout();
		}

		private void onSettlementTradeClick(object tag) {
			EntityType entityType = (EntityType)tag;
			int amount = isShiftHeld() ? Mathf.Min(mSettlementTrade.getAmount(entityType), BulkAmount) : 1;
			mSettlementTrade.remove(entityType, amount);
			mSettlementStock.add(entityType, amount);
			refreshLayout();
		}

		/// <summary>
		/// Runs through the panel's close callback. Dropping mPanel makes isVisible return false.
		/// </summary>
		private void onClose() {
			clear();
			TimeManager.CurrentInstance.unpause();
		}

		private void clear() {
			mPanel = null;
			mTraderStock = null;
			mTraderTrade = null;
			mSettlementTrade = null;
			mSettlementStock = null;
		}

		/// <summary>
		/// Only hiding has an effect here. Passing true does nothing.
		/// </summary>
		public void setVisible(bool visible) {
			if (!visible) {
				if (mPanel != null) {
					Singleton<GuiManager>.Instance.removePanel(mPanel);
				}
			}
		}

		private float getProductWidth() {
			return Screen.height * 0.1f;
		}

		/// <summary>
		/// The width fits six product cells plus one margin. At a screen height of 1080 that is 648
		/// plus the margin.
		/// </summary>
		private float getLayoutWidth() {
			return getProductWidth() * 6.0f + GuiConstants.getMargin();
		}

		/// <summary>
		/// Three rows of very small icons, each with a margin, plus one closing margin.
		/// </summary>
		private float getLayoutHeight() {
			return (GuiConstants.getMargin() + GuiConstants.getIconSize(GuiElementSize.VerySmall)) * 3.0f + GuiConstants.getMargin();
		}

		public bool isVisible() {
			return (mPanel != null);
		}
		
		public bool isShiftHeld(){
			return Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
		}

		/// <summary>
		/// Sums value times amount, then applies the commission and rounds. For example, 3 × 5 + 2
		/// × 10 = 35, and with a commission of 0.2 that becomes 42.
		/// </summary>
		private int calculateTradeValue(EntityAmounts amounts, float commission) {
			int total = 0;
			int count = amounts.getEntryCount();
			for (int i = 0; i < count; i++) {
				EntityAmount amount = amounts.getEntry(i);
				total += getTradeValue(amount.getEntityType()) * amount.getAmount();
			}
			return Mathf.RoundToInt(total * (1.0f + commission));
		}

		/// <summary>
		/// A resource type not valid for trade in the current era is worth 1. All other types use
		/// their own trade value.
		/// </summary>
		private int getTradeValue(EntityType entityType) {
			ResourceType resourceType = entityType as ResourceType;
			if (resourceType != null && !resourceType.isValidTradeEra(KnowledgeManager.CurrentInstance.getEra())) {
				return 1;
			}
			return entityType.getTradeValue();
		}
	}
}
