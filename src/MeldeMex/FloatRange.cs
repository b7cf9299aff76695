/*
 * Plain pair of bounds; the constructor stores them without checking that min ≤ max.
 */
namespace MeldeMex
{
	public struct FloatRange
	{
		public float Min;
		public float Max;

		public FloatRange(float min, float max)
		{
			Min = min;
			Max = max;
		}
	}
}
