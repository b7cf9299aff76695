/*
 * Wraps child elements in a frame inset by one uniform margin, so the frame's size is a child's
 * size plus twice the margin. setElement replaces all children with one and sets the size to match
 * it exactly, while add only grows the size to fit each new child. render draws the frame through
 * the base class, then places each child at the inner top-left corner unless its flags move it to
 * the right or bottom edge or center it.
 */
using UnityEngine;

namespace MeldeMex {
	public class GuiFrameLayout : GuiLayout
	{
		private float mMargin;
		
		public GuiFrameLayout(GuiElement element, GuiFlags flags = GuiFlags.None)
		{
			mMargin = GuiConstants.getMargin();
			mFlags = flags;
			
			setElement(element);
		}
		
		public GuiFrameLayout(GuiFlags flags = GuiFlags.None)
		{
			mFlags = flags;
			mMargin = GuiConstants.getMargin();
		}
		
		public void setElement(GuiElement element)
		{
			mElements.Clear();
			mElements.Add(element);
			// Example: a 100x40 element with a margin of 5 gives a 110x50 frame; the size is
			// assigned outright, so it can shrink as well as grow.
			mRect.size = element.getSize() + new Vector2(mMargin, mMargin) * 2;
		}
		
		public override void render()
		{	
			base.render();
			
			Vector2 initialPosition = mRect.position + new Vector2(mMargin, mMargin);
			
			for (int i = 0; i < mElements.Count; i ++)
			{
				Vector2 elementPosition = initialPosition;
				GuiElement element = mElements[i];
				
				if (element.hasAnyFlag(GuiFlags.AlignRight))
				{
					// Right alignment measures back from the frame's right edge minus the margin,
					// replacing the default left inset.
					elementPosition.x = mRect.position.x + mRect.size.x - mMargin - element.getWidth();
				}
				
				if (element.hasAnyFlag(GuiFlags.AlignBottom))
				{
					elementPosition.y = mRect.position.y + mRect.size.y - mMargin - element.getHeight();
				}
				
				// Rounding snaps the child to whole pixels before any horizontal centering offset
				// is added.
				elementPosition.x = Mathf.Round(elementPosition.x);
				elementPosition.y = Mathf.Round(elementPosition.y);
				
				if (element.hasAnyFlag(GuiFlags.CenterHorizontally))
				{
					elementPosition.x += (getWidth() - element.getWidth()) * 0.5f - mMargin;
				}
				
				element.setPosition(elementPosition);
				element.render();
			}
		}
		
		public override void add(GuiElement element)
		{
			base.add(element);
			
			// Each axis grows on its own to fit the new child plus margins and never shrinks, so
			// children of different shapes yield the larger width and the larger height.
			mRect.size = new Vector2(Mathf.Max(mRect.width, element.getSize().x + mMargin * 2), Mathf.Max(mRect.height, element.getSize().y + mMargin * 2));
		}
		
		/// <summary>
		/// Only the stored margin changes; the size set earlier by setElement or add keeps the old
		/// margin until one of them runs again.
		/// </summary>
		public void setMargin(float margin)
		{
			mMargin = margin;
		}
		
		public float getMargin()
		{
			return mMargin;
		}
	}
}
