using System;

namespace DawnOfMan
{
	/// <summary>
	/// An inclusive range of whole numbers. A class, so the Deserializer fills the fields of the
	/// existing instance.
	/// </summary>
	[Serializable]
	public class IntRange
	{
		public int Min;
		public int Max;

		public IntRange(int min, int max)
		{
			Min = min;
			Max = max;
		}
	}
}
