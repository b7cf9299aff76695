using UnityEngine;

namespace MeldeMex
{
	public static class MathUtil
	{
		/// <summary>
		/// Drops the height, e.g. (1, 5, 2) gives (1, 0, 2).
		/// </summary>
		public static Vector3 flatten(this Vector3 v)
		{
			return new Vector3(v.x, 0.0f, v.z);
		}

		public static Vector3 setY(this Vector3 v, float y)
		{
			return new Vector3(v.x, y, v.z);
		}

		public static float flatSqrDistance(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x;
			float dz = a.z - b.z;
			return dx * dx + dz * dz;
		}

		/// <summary>
		/// Integer power for non-negative exponents, e.g. intPow(2, 10) is 1024.
		/// </summary>
		public static int intPow(int value, int exponent)
		{
			int result = 1;
			for (int i = 0; i < exponent; i++)
			{
				result *= value;
			}

			return result;
		}

		/// <summary>
		/// Rotates counter-clockwise by the angle in radians.
		/// </summary>
		public static Vector2 rotate(Vector2 v, float angle)
		{
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
		}

		public static float celsiusToFarenheight(float celsius)
		{
			return celsius * 1.8f + 32.0f;
		}

		/// <summary>
		/// Snaps to the nearest multiple of the step, e.g. 7.4 with step 2 gives 8.
		/// </summary>
		public static float Quantize(float value, float step)
		{
			return Mathf.Round(value / step) * step;
		}

		public static Vector3 Quantize(Vector3 value, float step)
		{
			return new Vector3(Quantize(value.x, step), Quantize(value.y, step), Quantize(value.z, step));
		}
	}
}
