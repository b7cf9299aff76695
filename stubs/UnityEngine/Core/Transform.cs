// Stand-in for UnityEngine's Transform: local pose, parent and children; world pose through the parent chain.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a local position, rotation and scale and a link to its parent; world position,
	/// rotation and directions are worked out through the parent chain on every read, and world
	/// setters convert back to local values. Transforms without a parent are tracked in a shared
	/// set of roots.
	/// </summary>
	public class Transform : Component
	{
		internal static readonly HashSet<Transform> mRoots = new HashSet<Transform>();

		Transform mParent;
		List<Transform> mChildren = new List<Transform>();
		Vector3 mLocalPosition;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mLocalScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		// Unity's world scale: the diagonal of the inverse rotation times the world rotation-scale matrix.
		public Vector3 lossyScale => new Vector3(Vector3.Dot(right, TransformVector(new Vector3(1f, 0f, 0f))),
			Vector3.Dot(up, TransformVector(new Vector3(0f, 1f, 0f))), Vector3.Dot(forward, TransformVector(new Vector3(0f, 0f, 1f))));

		public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } set { rotation = Quaternion.fromToRotation(new Vector3(0f, 1f, 0f), value); } }
		public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

		public Transform parent { get { return mParent; } set { SetParent(value); } }
		public int childCount => mChildren.Count;
		public Transform GetChild(int index) => mChildren[index];

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (!worldPositionStays)
			{
				link(parent);
				return;
			}
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			link(parent);
			setWorldPose(worldPosition, worldRotation, worldScale);
		}

		void link(Transform parent)
		{
			unlink();
			mParent = parent;
			if (parent != null)
				parent.mChildren.Add(this);
			else
				mRoots.Add(this);
		}

		internal void setWorldPose(Vector3 worldPosition, Quaternion worldRotation, Vector3 worldScale)
		{
			position = worldPosition;
			rotation = worldRotation;
			mLocalScale = mParent == null ? worldScale : divide(worldScale, mParent.lossyScale);
		}

		internal void unlink()
		{
			if (mParent != null)
				mParent.mChildren.Remove(this);
			else
				mRoots.Remove(this);
			mParent = null;
		}

		// For a fresh clone: no children yet, hung under the given parent.
		internal void resetHierarchy(Transform parent)
		{
			mChildren = new List<Transform>();
			mParent = parent;
			parent?.mChildren.Add(this);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 result = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, point);
			return mParent == null ? result : mParent.TransformPoint(result);
		}

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 result = mLocalRotation * Vector3.Scale(mLocalScale, vector);
			return mParent == null ? result : mParent.TransformVector(result);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			if (mParent != null)
				point = mParent.InverseTransformPoint(point);
			return divide(Quaternion.inverse(mLocalRotation) * (point - mLocalPosition), mLocalScale);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			if (mParent != null)
				vector = mParent.InverseTransformVector(vector);
			return divide(Quaternion.inverse(mLocalRotation) * vector, mLocalScale);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Vector3 n = axis.normalized * (float)Math.Sin(angle * Mathf.Deg2Rad * 0.5f);
			Quaternion q = new Quaternion(n.x, n.y, n.z, (float)Math.Cos(angle * Mathf.Deg2Rad * 0.5f));
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// A direct child by name, or a path of names separated by '/'.
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				current = current.mChildren.Find(child => child.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		static Vector3 divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
	}
}
