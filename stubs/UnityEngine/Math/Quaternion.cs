// Stand-in for UnityEngine's Quaternion (the Unity engine is the host and is not rebuilt).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		// Unity's order: about z, then x, then y (degrees).
		public static Quaternion Euler(float x, float y, float z)
		{
			float h = Mathf.Deg2Rad * 0.5f;
			return new Quaternion(0f, (float) Math.Sin(y * h), 0f, (float) Math.Cos(y * h))
				* new Quaternion((float) Math.Sin(x * h), 0f, 0f, (float) Math.Cos(x * h))
				* new Quaternion(0f, 0f, (float) Math.Sin(z * h), (float) Math.Cos(z * h));
		}

		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

		// Worked in double on the unnormalised matrix terms, so it stays exact near x = +-90.
		public Vector3 eulerAngles
		{
			// This stub only reads the angles; Unity's eulerAngles can also be set.
			get
			{
				double X = x, Y = y, Z = z, W = w, m10 = 2 * (X * Y + W * Z), m11 = W * W - X * X + Y * Y - Z * Z;
				double cx = Math.Sqrt(m10 * m10 + m11 * m11), ex = Math.Atan2(2 * (W * X - Y * Z), cx), ey, ez = 0;
				if (cx > 1e-12) {
					ey = Math.Atan2(2 * (X * Z + W * Y), W * W - X * X - Y * Y + Z * Z);
					ez = Math.Atan2(m10, m11);
				} else
					ey = Math.Atan2(2 * (W * Y - X * Z), W * W + X * X - Y * Y - Z * Z);
				return new Vector3(degrees(ex), degrees(ey), degrees(ez));
			}
		}

		static float degrees(double rad)
		{
			float d = (float) (rad * (180 / Math.PI) % 360);
			d = d < 0f ? d + 360f : d;
			return d >= 360f ? d - 360f : d;
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero direction gives identity (Unity logs it).
			if (f == Vector3.zero)
				return identity;
			Vector3 r = Vector3.Cross(upwards, f).normalized;
			// Forward along the up vector: the shortest rotation from z to forward, as Unity does.
			if (r == Vector3.zero)
				return fromToRotation(new Vector3(0f, 0f, 1f), f);
			return fromBasis(r, Vector3.Cross(f, r), f);
		}

		// The shortest rotation taking one direction to another (about some axis normal to from when they are opposite).
		internal static Quaternion fromToRotation(Vector3 from, Vector3 to)
		{
			from = from.normalized;
			to = to.normalized;
			float dot = Vector3.Dot(from, to);
			if (dot < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(new Vector3(1f, 0f, 0f), from);
				if (axis.sqrMagnitude < 1e-6f)
					axis = Vector3.Cross(new Vector3(0f, 1f, 0f), from);
				axis = axis.normalized;
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 c = Vector3.Cross(from, to);
			float s = (float)Math.Sqrt((1f + dot) * 2f);
			return new Quaternion(c.x / s, c.y / s, c.z / s, s * 0.5f);
		}

		internal static Quaternion inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		// Rotation whose matrix has the columns a, b, c (orthonormal).
		internal static Quaternion fromBasis(Vector3 a, Vector3 b, Vector3 c)
		{
			float t = a.x + b.y + c.z, s;
			if (t > 0f) {
				s = (float) Math.Sqrt(t + 1f) * 2f;
				return new Quaternion((b.z - c.y) / s, (c.x - a.z) / s, (a.y - b.x) / s, 0.25f * s);
			} else if (a.x > b.y && a.x > c.z) {
				s = (float) Math.Sqrt(1f + a.x - b.y - c.z) * 2f;
				return new Quaternion(0.25f * s, (b.x + a.y) / s, (c.x + a.z) / s, (b.z - c.y) / s);
			} else if (b.y > c.z) {
				s = (float) Math.Sqrt(1f + b.y - a.x - c.z) * 2f;
				return new Quaternion((b.x + a.y) / s, 0.25f * s, (c.y + b.z) / s, (c.x - a.z) / s);
			}
			s = (float) Math.Sqrt(1f + c.z - a.x - b.y) * 2f;
			return new Quaternion((c.x + a.z) / s, (c.y + b.z) / s, 0.25f * s, (a.y - b.x) / s);
		}

		static Quaternion normalize(Quaternion q)
		{
			float m = (float) Math.Sqrt(dot(q, q));
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		static float dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

		public static float Angle(Quaternion a, Quaternion b)
		{
			float d = Math.Min(Math.Abs(dot(a, b)), 1f);
			return d > 1f - 1e-6f ? 0f : (float) Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			return angle == 0f ? to : slerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		static Quaternion slerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float d = dot(a, b);
			if (d < 0f) {
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				d = -d;
			}
			float wa = 1f - t, wb = t;
			if (d < 0.9995f) {
				double theta = Math.Acos(d), sin = Math.Sin(theta);
				wa = (float) (Math.Sin((1f - t) * theta) / sin);
				wb = (float) (Math.Sin(t * theta) / sin);
			}
			return normalize(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
	}
}
