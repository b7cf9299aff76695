/*
 * Named base for debug entries; each subclass builds its own GUI control.
 */
namespace MeldeMex
{
	public abstract class DebugValue
	{
		private string mName;

		public abstract GuiElement createControls();

		public DebugValue(string name)
		{
			mName = name;
			}

		public string getName()
		{
			return mName;
		}
	}
}
