// Stand-in for UnityEngine's Matrix4x4 (the Unity engine is the host and is not rebuilt).
using System;

namespace UnityEngine
{
	// Only TRS builds matrices here, so each is affine: three axis columns and a translation.
	public struct Matrix4x4
	{
		/// <summary>
		/// Only the three axis columns and the translation are stored, so the bottom row is always
		/// 0, 0, 0, 1; Unity's matrix holds all sixteen entries and can be projective.
		/// </summary>
		Vector3 mX, mY, mZ, mT;

		Matrix4x4(Vector3 x, Vector3 y, Vector3 z, Vector3 t) { mX = x; mY = y; mZ = z; mT = t; }

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
			=> new Matrix4x4(q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z), pos);

		public Matrix4x4 inverse
		{
			get
			{
				Vector3 r0 = Vector3.Cross(mY, mZ), r1 = Vector3.Cross(mZ, mX), r2 = Vector3.Cross(mX, mY);
				float det = Vector3.Dot(mX, r0);
				r0 /= det; r1 /= det; r2 /= det;
				return new Matrix4x4(new Vector3(r0.x, r1.x, r2.x), new Vector3(r0.y, r1.y, r2.y), new Vector3(r0.z, r1.z, r2.z),
					-new Vector3(Vector3.Dot(r0, mT), Vector3.Dot(r1, mT), Vector3.Dot(r2, mT)));
			}
		}

		public Vector3 lossyScale => new Vector3(mX.magnitude, mY.magnitude, mZ.magnitude);
		public Quaternion rotation => Quaternion.fromBasis(mX.normalized, mY.normalized, mZ.normalized);

		public Vector4 GetColumn(int i) => i switch {
			0 => new Vector4(mX.x, mX.y, mX.z, 0f),
			1 => new Vector4(mY.x, mY.y, mY.z, 0f),
			2 => new Vector4(mZ.x, mZ.y, mZ.z, 0f),
			3 => new Vector4(mT.x, mT.y, mT.z, 1f),
			_ => throw new IndexOutOfRangeException("Invalid column index!")
		};

		public Vector3 MultiplyPoint(Vector3 p) => mX * p.x + mY * p.y + mZ * p.z + mT;
		public Vector3 MultiplyVector(Vector3 v) => mX * v.x + mY * v.y + mZ * v.z;
	}
}
