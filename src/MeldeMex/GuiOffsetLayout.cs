using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Draws an element shifted by an offset while keeping the element's size, e.g. to scroll
	/// credits.
	/// </summary>
	public class GuiOffsetLayout : GuiElement
	{
		private GuiElement mElement;
		private Vector2 mOffset;

		public GuiOffsetLayout(GuiElement element, Vector2 offset)
		{
			mElement = element;
			mOffset = offset;
			mRect.size = element.getSize();
		}

		public void setOffset(Vector2 offset)
		{
			mOffset = offset;
		}

		public override void render()
		{
			mElement.setPosition(mRect.position + mOffset);
			mElement.render();
		}

		public override void onEvent()
		{
			mElement.onEvent();
		}

		public override void update(float timeStep)
		{
			mElement.update(timeStep);
		}
	}
}
