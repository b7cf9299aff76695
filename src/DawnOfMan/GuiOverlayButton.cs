/*
 * A button that, after the base button is drawn, adds an optional overlay image that extends past
 * its edges and an optional corner badge with text. The setters can be called at any time and take
 * effect on the next render.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiOverlayButton : GuiButton {
	private Texture2D mOverlayImage;
	private float mMargin;
	private Texture2D mCornerOverlay;
	private string mCornerText;
	private float mCornerSize;
	private GUIStyle mTextStyle;

	public GuiOverlayButton(Texture2D image, string toltip, GuiElementSize elementSize, VoidParameterCallback callback, object tag)
		: base(image, toltip, elementSize, callback, tag, 0) {
	}

	public void setOverlayImage(Texture2D overlayImage, float margin) {
		mOverlayImage = overlayImage;
		mMargin = margin;
	}

	public void setCornerOverlay(Texture2D overlayImage, string text, float cornerSize) {
		mCornerOverlay = overlayImage;
		mCornerText = text;
		mCornerSize = cornerSize;
	}

	public override void render() {
		base.render();
		createStyle();
		if (mOverlayImage != null) {
			Rect position = mRect;
			// The overlay grows by the margin on every side. A 64×64 rect at (10,10) with margin 4
			// becomes 72×72 at (6,6).
			position.position -= new Vector2(mMargin, mMargin);
			position.size += new Vector2(mMargin, mMargin) * 2;
			GUI.DrawTexture(position, mOverlayImage);
		}
		// The badge needs both an image and text; either alone draws nothing.
		if (mCornerOverlay != null && mCornerText != null) {
			Rect cornerRect = mRect;
			// The badge square is centered on the bottom-right corner. For rect (10,10,64,64) and
			// corner size 20, it starts at (64,64), so its center is at (74,74).
			cornerRect.position += cornerRect.size - new Vector2(mCornerSize, mCornerSize) * 0.5f;
			cornerRect.size = new Vector2(mCornerSize, mCornerSize);
			GUI.DrawTexture(cornerRect, mCornerOverlay);
			GUI.Label(cornerRect, mCornerText, mTextStyle);
		}
	}

	/// <summary>
	/// Built on the first render and reused; the text is centered in the badge square.
	/// </summary>
	private void createStyle() {
		if (mTextStyle == null) {
			mTextStyle = new GUIStyle(GUI.skin.label);
			mTextStyle.alignment = TextAnchor.MiddleCenter;
			Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Small).applyToStyle(mTextStyle);
			mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.VerySmall);
		}
	}
}
}
