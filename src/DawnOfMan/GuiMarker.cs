/*
 * Wraps another element and draws a marker texture centered on it. The marker takes the wrapped
 * element's size and vertical-centering flag for layout, places the element at its own position
 * each frame, and forwards update and events to it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
public class GuiMarker : GuiElement {

	private GuiElementSize mElementSize;
	private GuiElement mElement;
	private Texture2D mMarkerTextuire;

	public GuiMarker(GuiElement element, GuiElementSize elementSize = GuiElementSize.Medium) {
		mElementSize = elementSize;
		mElement = element;
		mMarkerTextuire = GlobalResources.getUiImage(UiImage.UiMarker);
		mRect.size = element.getSize();
		if (element.hasAnyFlag(GuiFlags.CenterVertically)) {
			mFlags |= GuiFlags.CenterVertically;
		}
	}

	public override void render() {
		float width = mRect.size.x;
		float height = mRect.size.y;
		float markerSize = GuiConstants.getIconSize(mElementSize);
		Vector2 iconSize = new Vector2(markerSize, markerSize);
		// reposition
		Vector2 markerStart = (mRect.position - iconSize) + new Vector2(width - markerSize, height - markerSize) * 0.5f;
		Rect markerRect = new Rect(
			markerStart,
			iconSize * 3.0f
			);
		// render element
		mElement.setPosition(mRect.position);
		mElement.render();
		// render
		if (markerStart.y < 0.0f) {
			markerRect.position = markerStart;
			GUI.DrawTextureWithTexCoords(markerRect, mMarkerTextuire, new Rect(0.0f, 1.0f, 1.0f, -1.0f));
		} else {
			GUI.DrawTexture(markerRect, mMarkerTextuire);
		}
	}

	public override void update(float timeStep) {
		mElement.update(timeStep);
	}

	public override void onEvent() {
		mElement.onEvent();
	}
}
}
