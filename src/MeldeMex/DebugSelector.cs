/*
 * Debug entry offering the names of enum type T in a selector widened by half and storing the
 * chosen enum member.
 */
using System;

namespace MeldeMex
{
	public class DebugSelector<T> : DebugValue
	{
		private int mSelectedInt;

		private T mSelectedOption;

		public DebugSelector(string name) : base(name)
		{}

		public override GuiElement createControls ()
		{
			string[] options = Enum.GetNames(typeof(T));

			GuiSelector selector = new GuiSelector(options, mSelectedInt, GuiElementSize.Small, onChanged, null);
			selector.setWidth(selector.getWidth()*1.5f);

			return selector;
		}

		public T getValue()
		{
			return mSelectedOption;
		}

		public void onChanged (GuiSelector selector, object tag, int value)
		{
			mSelectedInt = value;
			// Enum.GetValues and Enum.GetNames list members in the same order, so the selector
			// index maps straight to a value.
			mSelectedOption = (T)Enum.GetValues(typeof(T)).GetValue(mSelectedInt);
		}
	}
}
