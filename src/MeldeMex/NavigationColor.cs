namespace MeldeMex
{
	/// <summary>
	/// A colour shared by the nodes of one connected region of the navigation graph; nodes with
	/// the same index can reach each other. An invalidated colour has index -1.
	/// </summary>
	public class NavigationColor
	{
		private int mIndex;
		private bool mEnclosed = false;

		public NavigationColor(int index)
		{
			mIndex = index;
		}

		public int getIndex()
		{
			return mIndex;
		}

		public void setIndex(int index)
		{
			mIndex = index;
		}

		/// <summary>
		/// Marks the region as fully explored.
		/// </summary>
		public void setEnclosed()
		{
			mEnclosed = true;
		}

		public bool isEnclosed()
		{
			return mEnclosed;
		}
	}
}
