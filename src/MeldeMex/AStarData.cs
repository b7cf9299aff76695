namespace MeldeMex
{
	/// <summary>
	/// A node's bookkeeping for one A* search, stamped with that search's id: the cost from the
	/// start, the node it was reached from, and whether it is still open.
	/// </summary>
	public class AStarData
	{
		private int mExecutionId = -1;
		private bool mOpen;
		private float mCost;
		private NavigationNode mParent;

		public void init(int executionId)
		{
			mExecutionId = executionId;
			mOpen = true;
			mCost = 0.0f;
			mParent = null;
		}

		public int getExecutionId()
		{
			return mExecutionId;
		}

		public bool isOpen()
		{
			return mOpen;
		}

		public void close()
		{
			mOpen = false;
		}

		public float getCost()
		{
			return mCost;
		}

		public NavigationNode getParent()
		{
			return mParent;
		}

		public void set(float cost, NavigationNode parent)
		{
			mCost = cost;
			mParent = parent;
		}
	}
}
