/*
 * An image-only label that draws the same expanded overlay image and corner badge on top of the
 * base label. Its badge text is bold and keeps the default label font.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiOverlayLabel : GuiLabel {
	private Texture2D mOverlayImage;
	private float mMargin;
	private Texture2D mCornerOverlay;
	private string mCornerText;
	private float mCornerSize;
	private GUIStyle mTextStyle;

	public GuiOverlayLabel(Texture2D image, GuiElementSize elementSize)
		: base(image, null, elementSize) {
	}

	public void setOverlayImage(Texture2D overlayImage, float margin) {
		mOverlayImage = overlayImage;
		mMargin = margin;
	}

	public override void render() {
		base.render();
		createStyle();
		if (mOverlayImage != null) {
			Rect position = mRect;
			// Extends the overlay by the margin on all four sides, so it frames the image.
			position.position -= new Vector2(mMargin, mMargin);
			position.size += new Vector2(mMargin, mMargin) * 2;
			GUI.DrawTexture(position, mOverlayImage);
		}
		if (mCornerOverlay != null && mCornerText != null) {
			Rect cornerRect = mRect;
			// Places the badge so its center sits on the label's bottom-right corner.
			cornerRect.position += cornerRect.size - new Vector2(mCornerSize, mCornerSize) * 0.5f;
			cornerRect.size = new Vector2(mCornerSize, mCornerSize);
			GUI.DrawTexture(cornerRect, mCornerOverlay);
			GUI.Label(cornerRect, mCornerText, mTextStyle);
		}
	}

	/// <summary>
	/// Built on the first render and reused. Unlike the button variant, no skin font is applied, so
	/// only the size, bold style and centering differ from the default label.
	/// </summary>
	private void createStyle() {
		if (mTextStyle == null) {
			mTextStyle = new GUIStyle(GUI.skin.label);
			mTextStyle.alignment = TextAnchor.MiddleCenter;
			mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.VerySmall);
			mTextStyle.fontStyle = FontStyle.Bold;
		}
	}

	public void setCornerOverlay(Texture2D overlayImage, string text, float cornerSize) {
		mCornerOverlay = overlayImage;
		mCornerText = text;
		mCornerSize = cornerSize;
	}
}
}
