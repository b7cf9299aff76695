/*
 * Stores a tree prototype index together with a time of year, both fixed at construction and read
 * through two getters.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class RestoreHarvestedTreeEvent
	{
		int mPrototypeIndex;
		float mTimeOfYear;

		public RestoreHarvestedTreeEvent(int prototypeIndex, float timeOfYear)
		{
			mPrototypeIndex = prototypeIndex;
			mTimeOfYear = timeOfYear;
		}

		public float getTimeOfYear()
		{
			return mTimeOfYear;
		}

		public int getPrototypeIndex()
		{
			return mPrototypeIndex;
		}
	}
}
