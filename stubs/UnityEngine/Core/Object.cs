// Stand-in for UnityEngine's Object: names, deferred Destroy, fake null and Instantiate.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static readonly List<Object> mPendingDestroy = new List<Object>();

		string mName = "";
		bool mDestroyPending;
		internal bool mDestroyed;

		public string name { get { return getName(); } set { setName(value); } }
		internal virtual string getName() => mName;
		internal virtual void setName(string value) { mName = value; }

		// Takes effect when the host calls ProcessDestroyed at the end of the frame, as in Unity.
		public static void Destroy(Object obj)
		{
			if (obj == null || obj.mDestroyPending)
				return;
			obj.mDestroyPending = true;
			mPendingDestroy.Add(obj);
		}

		// Host hook: run once at the end of each frame.
		public static void ProcessDestroyed()
		{
			Object[] pending = mPendingDestroy.ToArray();
			mPendingDestroy.Clear();
			foreach (Object obj in pending)
			{
				if (!obj.mDestroyed)
					obj.destroyNow();
			}
		}

		internal virtual void destroyNow() { mDestroyed = true; }

		// The components of that type on the scene's active objects.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Transform root in new List<Transform>(Transform.mRoots))
			{
				if (!root.gameObject.activeInHierarchy)
					continue;
				foreach (Component component in root.gameObject.GetComponentsInChildren(typeof(T), false))
					found.Add((T)(Object)component);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject gameObject)
				return (T)(Object)gameObject.cloneHierarchy();
			Object copy = original.memberwiseCopy();
			copy.name = original.name + "(Clone)";
			return (T)copy;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = Instantiate(original);
			Transform transform = copy is GameObject gameObject ? gameObject.transform : ((Component)(Object)copy).transform;
			if (parent != null)
				transform.SetParent(parent, false);
			transform.position = position;
			transform.rotation = rotation;
			return copy;
		}

		// Shallow copy used for clones; a stand-in holding collections of its own may override it.
		internal virtual Object memberwiseCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.mDestroyPending = false;
			copy.mDestroyed = false;
			return copy;
		}

		static bool isNull(Object obj) => (object)obj == null || obj.mDestroyed;

		public static bool operator ==(Object a, Object b)
		{
			if (isNull(a) || isNull(b))
				return isNull(a) && isNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object obj) => !isNull(obj);
		public override bool Equals(object other) => other is Object obj ? this == obj : other == null && mDestroyed;
		public override int GetHashCode() => base.GetHashCode();
	}
}
