/*
 * Container of prop sets that forwards onValidate to each set in order.
 */
using System;

namespace DawnOfMan
{
	[Serializable]
	public class PropParameters
	{
		public PropSetParameters[] PropSets;

		public PropParameters()
		{
		}

		public void onValidate()
		{
			foreach (PropSetParameters propSet in PropSets)
			{
				propSet.onValidate();
			}
		}
	}
}
