using System;

namespace DawnOfMan
{
	/// <summary>
	/// Parts of the UI a scenario can lock.
	/// </summary>
	[Flags]
	public enum LockFlags
	{
		None = 0,
		BuildMenu = 1 << 0,
		WorkAreas = 1 << 1,
		Management = 1 << 2,
		ContextActions = 1 << 3,
		CraftRecipes = 1 << 4,
		Techs = 1 << 5
	}
}
