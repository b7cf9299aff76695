using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// A cubic Hermite segment from point1 to point2 that leaves point1 along tangent1 and reaches
	/// point2 along tangent2; t runs from 0 to 1.
	/// </summary>
	public class HermiteSpline
	{
		private Vector3 mPoint1;
		private Vector3 mPoint2;
		private Vector3 mTangent1;
		private Vector3 mTangent2;

		public HermiteSpline(Vector3 point1, Vector3 point2, Vector3 tangent1, Vector3 tangent2)
		{
			mPoint1 = point1;
			mPoint2 = point2;
			mTangent1 = tangent1;
			mTangent2 = tangent2;
		}

		public Vector3 calculatePosition(float t)
		{
			float t2 = t * t;
			float t3 = t2 * t;
			return mPoint1 * (2 * t3 - 3 * t2 + 1) + mTangent1 * (t3 - 2 * t2 + t) +
			       mPoint2 * (-2 * t3 + 3 * t2) + mTangent2 * (t3 - t2);
		}

		/// <summary>
		/// The derivative of the position with respect to t.
		/// </summary>
		public Vector3 calculateTangent(float t)
		{
			float t2 = t * t;
			return mPoint1 * (6 * t2 - 6 * t) + mTangent1 * (3 * t2 - 4 * t + 1) +
			       mPoint2 * (-6 * t2 + 6 * t) + mTangent2 * (3 * t2 - 2 * t);
		}

		/// <summary>
		/// The straight distance between the end points.
		/// </summary>
		public float getLinearLength()
		{
			return Vector3.Distance(mPoint1, mPoint2);
		}

		public Vector3 getPoint1()
		{
			return mPoint1;
		}

		public Vector3 getPoint2()
		{
			return mPoint2;
		}
	}
}
