using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Shows a grid in a view of fixed height with a vertical scroll bar; the view is as wide as
	/// the grid plus the bar.
	/// </summary>
	public class GuiScrollLayout : GuiLayout
	{
		private const float ScrollBarWidth = 16.0f;

		private Vector2 mScrollPosition = Constants.Vector2Zero;

		public GuiScrollLayout(GuiGridLayout element, float height, GuiFlags flags = GuiFlags.None)
		{
			mFlags = flags;
			mRect.height = height;
			setElement(element);
		}

		public void setElement(GuiGridLayout element)
		{
			mElements.Clear();
			mElements.Add(element);
			mRect.width = element.getWidth() + GuiConstants.getAdjustedSize(ScrollBarWidth);
		}

		public override void render()
		{
			base.render();
			beginView();
			mElements[0].render();
			GUI.EndScrollView();
		}

		public override void onEvent()
		{
			beginView();
			mElements[0].onEvent();
			GUI.EndScrollView();
		}

		/// <summary>
		/// Inside the view the grid sits at the origin, in the view's own coordinates.
		/// </summary>
		private void beginView()
		{
			GuiElement element = mElements[0];
			element.setPosition(Constants.Vector2Zero);
			Rect view = new Rect(0.0f, 0.0f, element.getWidth(), element.getHeight());
			mScrollPosition = GUI.BeginScrollView(mRect, mScrollPosition, view);
		}
	}
}
