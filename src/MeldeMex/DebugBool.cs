/*
 * Debug boolean shown as a small toggle; the toggle callback writes the new state back, so
 * getValue reflects the latest click.
 */
namespace MeldeMex
{
	public class DebugBool : DebugValue
	{
		private bool mValue;

		public DebugBool(string name, bool value) : base(name)
		{
			mValue = value;
		}

		public override GuiElement createControls ()
		{
			GuiToggle checkbox = new GuiToggle(GuiElementSize.Small, onToggle, null);
			checkbox.setValue(mValue);
			return checkbox;
		}

		private void onToggle (object tag, bool active)
		{
			mValue = active;
		}

		public bool getValue ()
		{
			return mValue;
		}
	}
}
