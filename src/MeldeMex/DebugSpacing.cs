/*
 * Nameless debug entry whose control is a 1 by 1 GuiSpacing rather than an editable value.
 */
namespace MeldeMex
{
	public class DebugSpacing : DebugValue
	{
		private bool mValue;

		public DebugSpacing() : base("")
		{}

		public override GuiElement createControls ()
		{
			return new GuiSpacing(1, 1);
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
