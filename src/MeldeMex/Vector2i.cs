using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// An integer 2D vector for grid cells.
	/// </summary>
	public struct Vector2i
	{
		public static readonly Vector2i Zero = new Vector2i(0, 0);

		public int x;
		public int y;

		public Vector2i(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude()
		{
			return Mathf.Sqrt(x * x + y * y);
		}

		public Vector2 toFloat()
		{
			return new Vector2(x, y);
		}

		public static int Dot(Vector2i a, Vector2i b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// Rotates by the angle in degrees, counter-clockwise, and rounds to the nearest cell.
		/// </summary>
		public static Vector2i Rotate(Vector2i v, float angle)
		{
			Vector2 rotated = MathUtil.rotate(v.toFloat(), angle * Mathf.Deg2Rad);
			return new Vector2i(Mathf.RoundToInt(rotated.x), Mathf.RoundToInt(rotated.y));
		}

		public static Vector2i operator +(Vector2i a, Vector2i b)
		{
			return new Vector2i(a.x + b.x, a.y + b.y);
		}

		public static Vector2i operator -(Vector2i a, Vector2i b)
		{
			return new Vector2i(a.x - b.x, a.y - b.y);
		}

		public static Vector2i operator -(Vector2i a)
		{
			return new Vector2i(-a.x, -a.y);
		}

		public static Vector2i operator *(Vector2i a, int b)
		{
			return new Vector2i(a.x * b, a.y * b);
		}

		public static Vector2i operator /(Vector2i a, int b)
		{
			return new Vector2i(a.x / b, a.y / b);
		}

		public static bool operator ==(Vector2i a, Vector2i b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2i a, Vector2i b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Vector2i && this == (Vector2i)other;
		}

		public override int GetHashCode()
		{
			return x * 73856093 ^ y * 19349663;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
