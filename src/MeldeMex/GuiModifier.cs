/*
 * Wraps one element. The constructor copies the element's flags and size, and update refreshes the
 * size after the element updates. render saves GUI.enabled, GUI.color and GUI.contentColor,
 * applies this modifier's settings, places the element at the modifier's position, draws it and
 * restores the saved values. onEvent reaches the element only while the modifier is enabled.
 */
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Draws another element with a colour and, when disabled, greyed out and deaf to input.
	/// </summary>
	public class GuiModifier : GuiElement
	{
		private GuiElement mElement;
		private bool mEnabled = true;
		private bool mHasColor = false;
		private Color mColor;
		private ColorModifierType mColorModifierType = ColorModifierType.Color;

		public GuiModifier(GuiElement element)
		{
			mElement = element;
			// Flags are copied once here, so later changes to the element's flags are not picked
			// up.
			mFlags = element.getFlags();
			mRect.size = element.getSize();
		}

		public GuiModifier(GuiElement element, bool enabled) : this(element)
		{
			mEnabled = enabled;
		}

		public GuiModifier(GuiElement element, Color color, ColorModifierType colorModifierType = ColorModifierType.Color) : this(element)
		{
			setColor(color);
			mColorModifierType = colorModifierType;
		}

		/// <summary>
		/// Chains through the colour constructor first, then overrides the enabled state.
		/// </summary>
		public GuiModifier(GuiElement element, bool enabled, Color color, ColorModifierType colorModifierType) : this(element, color, colorModifierType)
		{
			mEnabled = enabled;
		}

		public void setEnabled(bool enabled)
		{
			mEnabled = enabled;
		}

		public void setColor(Color color)
		{
			mColor = color;
			mHasColor = true;
		}

		public void setColorModifierType(ColorModifierType colorModifierType)
		{
			mColorModifierType = colorModifierType;
		}

		public override void render()
		{
			bool enabled = GUI.enabled;
			Color color = GUI.color;
			Color contentColor = GUI.contentColor;

			// Combined with the current state, so a modifier inside a disabled parent cannot turn
			// input back on.
			GUI.enabled = enabled && mEnabled;
			if (mHasColor)
			{
				if (mColorModifierType == ColorModifierType.Color)
				{
					GUI.color = mColor;
				}
				else
				{
					GUI.contentColor = mColor;
				}
			}

			// The element is moved to the modifier's position on every draw, so parent layouts
			// only need to place the modifier.
			mElement.setPosition(mRect.position);
			mElement.render();

			// Restoring these stops the tint and the disabled state from leaking into elements
			// drawn afterwards.
			GUI.enabled = enabled;
			GUI.color = color;
			GUI.contentColor = contentColor;
		}

		public override void onEvent()
		{
			if (mEnabled)
			{
				mElement.onEvent();
			}
		}

		public override void update(float timeStep)
		{
			mElement.update(timeStep);
			// Follows the element's size after its update, so the enclosing layout sees any
			// resizing.
			mRect.size = mElement.getSize();
		}
	}
}
