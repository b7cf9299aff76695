/*
 * Draws a row of entity costs as icons, either as an icon followed by its number for each entry,
 * or in condensed mode as one icon repeated once per unit. The size is computed once in the
 * constructor from the entries, and render then lays the entries out left to right from the rect
 * position.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiCostsLabel : GuiControl {
	private GUIStyle mStyle;
	private EntityAmounts mAmounts;
	private bool mCondensed;
	private float mMargin;

	public GuiCostsLabel(EntityAmounts costs, bool condensed = false) {
		// The default gap between icons is half the standard margin; the second constructor takes
		// it explicitly.
		mMargin = GuiConstants.getMargin() * 0.5f;
		mAmounts = costs;
		mCondensed = condensed;
		calculateSize();
	}

	public GuiCostsLabel(EntityAmounts costs, float margin, bool condensed = false) {
		mMargin = margin;
		mAmounts = costs;
		mCondensed = condensed;
		calculateSize();
	}

	/// <summary>
	/// Worked example with small icon size s and margin m: three entries in normal mode give 3 × 2s
	/// + 2m. Condensed entries with amounts 2 and 1 give 3s + m. The amounts here are read at
	/// construction only.
	/// </summary>
	private void calculateSize() {
		int entryCount = mAmounts.getEntryCount();
		// calculate width
		mRect.width = 0;
		for (int i = 0; i < entryCount; i++) {
			float size = GuiConstants.getIconSize(GuiElementSize.Small);
			// The margin is added only between entries, never after the last one.
			if (i < entryCount - 1) {
				mRect.width += mMargin;
			}
			if (mCondensed) {
				mRect.width += size * mAmounts.getEntry(i).getAmount();
			} else {
				mRect.width += size * 2;
			}
		}
		// Height is one small icon, and render uses this height as the side of every icon and
		// number cell.
		mRect.height = GuiConstants.getIconSize(GuiElementSize.Small);
	}

	public override void render() {
		createStyle();
		Vector2 position = mRect.position;
		int entryCount = mAmounts.getEntryCount();
		for (int i = 0; i < entryCount; i++) {
			EntityAmount entry = mAmounts.getEntry(i);
			// Entries with zero or negative amounts draw nothing, and the next entry starts where
			// this one would have.
			if (entry.getAmount() <= 0) {
				continue;
			}
			EntityType entityType = entry.getEntityType();
			Texture2D typeImage = entityType.getIcon();
			string text = entry.getAmount().ToString();
			Vector2 typeSize = new Vector2(mRect.height, mRect.height);
			if (mCondensed) {
				// Condensed mode draws the icon `amount` times, stepping one icon plus margin each
				// time, and shows no number.
				for (int c = 0; c < entry.getAmount(); c++) {
					GUI.DrawTexture(new Rect(position, typeSize), typeImage);
					position.x += mRect.height + mMargin;
				}
			} else {
				Vector2 typeStartPosition = position;
				GUI.DrawTexture(new Rect(position, typeSize), typeImage);
				position.x += mRect.height + mMargin;
				GUI.Label(new Rect(position, typeSize), text, mStyle);
				position.x += mRect.height + mMargin;
				// The width is doubled so the invisible label spans both the icon and the number,
				// giving the whole pair the entity name as its tooltip.
				typeSize.x *= 2;
				GUI.Label(new Rect(typeStartPosition, typeSize), new GUIContent("", entry.getEntityType().getName()), mStyle);
			}
		}
	}

	/// <summary>
	/// Built on the first render, where GUI.skin is available, and reused on later frames.
	/// </summary>
	private void createStyle() {
		if (mStyle == null) {
			mStyle = new GUIStyle(GUI.skin.label);
			mStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Small);
			mStyle.normal.textColor = GuiSettings.Instance.TextColor;
			mStyle.padding = new RectOffset(0, 0, 0, 0);
			mStyle.margin = new RectOffset(0, 0, 0, 0);
			mStyle.border = new RectOffset(0, 0, 0, 0);
			mStyle.alignment = TextAnchor.MiddleLeft;
			Singleton<GuiManager>.Instance.getSkin().getFontDefinition(GuiConstants.getSkinFont(GuiElementSize.Small)).applyToStyle(mStyle);
		}
	}
}
}
