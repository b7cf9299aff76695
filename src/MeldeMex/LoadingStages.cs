using System.Collections.Generic;

namespace MeldeMex
{
	/// <summary>
	/// Loading steps run in the order added. Each updateLoad calls the current step once and moves
	/// on when it returns true, so a step can take several updates.
	/// </summary>
	public class LoadingStages
	{
		private List<BoolCallback> mStages = new List<BoolCallback>();
		private int mCurrentStage = 0;

		public void add(BoolCallback stage)
		{
			mStages.Add(stage);
		}

		public void updateLoad()
		{
			if (!isLoaded() && mStages[mCurrentStage]())
			{
				mCurrentStage++;
			}
		}

		public bool isLoaded()
		{
			return mCurrentStage >= mStages.Count;
		}

		/// <summary>
		/// The share of steps finished, from 0 to 1.
		/// </summary>
		public float getProgress()
		{
			if (mStages.Count == 0)
			{
				return 1.0f;
			}

			return (float)mCurrentStage / mStages.Count;
		}
	}
}
