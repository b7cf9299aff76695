using System.Collections.Generic;

namespace MeldeMex
{
	/// <summary>
	/// The colours of one colouring pass. Nodes keep their colour objects, so invalidating a
	/// colour uncolours its nodes at once.
	/// </summary>
	public class NavigationColorList
	{
		private List<NavigationColor> mColors = new List<NavigationColor>();

		public NavigationColor addColor()
		{
			NavigationColor color = new NavigationColor(mColors.Count);
			mColors.Add(color);
			return color;
		}

		/// <summary>
		/// Uncolours every node, so a new pass starts from index 0.
		/// </summary>
		public void invalidateAll()
		{
			for (int i = 0; i < mColors.Count; i++)
			{
				mColors[i].setIndex(-1);
			}

			mColors.Clear();
		}

		/// <summary>
		/// Uncolours regions whose flood stopped at its node limit.
		/// </summary>
		public void invalidateNotEnclosed()
		{
			for (int i = 0; i < mColors.Count; i++)
			{
				if (!mColors[i].isEnclosed())
				{
					mColors[i].setIndex(-1);
				}
			}
		}
	}
}
