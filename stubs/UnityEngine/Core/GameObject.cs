// Stand-in for UnityEngine's GameObject: a component container in a transform hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		Transform mTransform;
		bool mActiveSelf = true;

		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			attach(new Transform());
		}

		GameObject(bool empty) { }

		public Transform transform => mTransform;
		public bool activeInHierarchy => mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) { mActiveSelf = value; }

		void attach(Component component)
		{
			component.mGameObject = this;
			mComponents.Add(component);
			if (component is Transform transform)
			{
				mTransform = transform;
				if (transform.parent == null)
					Transform.mRoots.Add(transform);
			}
			else if (component is Collider collider)
				Physics.mColliders.Add(collider);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType, true);
			attach(component);
			return component;
		}

		// A loaded prefab or model is an asset: it is not in the scene, only its copies are.
		internal void makeAsset()
		{
			Transform.mRoots.Remove(mTransform);
			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
				Physics.mColliders.Remove(collider);
		}

		public T GetComponent<T>()
		{
			foreach (Component component in mComponents)
			{
				if (component is T result)
					return result;
			}
			return default(T);
		}

		public Component GetComponent(Type type) => mComponents.Find(type.IsInstanceOfType);

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component component in mComponents)
			{
				if (component is T typed)
					result.Add(typed);
			}
			return result.ToArray();
		}

		// Unity's order: this object first (always searched, active or not), then the children depth
		// first; inactive children only when asked.
		List<Component> query(Type type, bool includeInactive, bool firstOnly)
		{
			List<Component> result = new List<Component>();
			collect(type, includeInactive, result, firstOnly);
			return result;
		}

		void collect(Type type, bool includeInactive, List<Component> result, bool firstOnly)
		{
			foreach (Component component in mComponents)
			{
				if (type.IsInstanceOfType(component))
				{
					result.Add(component);
					if (firstOnly)
						return;
				}
			}
			for (int i = 0; i < mTransform.childCount && !(firstOnly && result.Count > 0); i++)
			{
				GameObject child = mTransform.GetChild(i).gameObject;
				if (includeInactive || child.mActiveSelf)
					child.collect(type, includeInactive, result, firstOnly);
			}
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			List<Component> result = query(typeof(T), includeInactive, true);
			return result.Count > 0 ? (T)(object)result[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return query(typeof(T), includeInactive, false).ConvertAll(component => (T)(object)component).ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return query(type, includeInactive, false).ToArray();
		}

		// Cube and Sphere get their colliders; the Quad gets a MeshCollider that raycasts as Unity's quad.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject gameObject = new GameObject(type.ToString());
			gameObject.AddComponent<MeshFilter>();
			gameObject.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Cube)
				gameObject.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Sphere)
				gameObject.AddComponent<SphereCollider>();
			else
				gameObject.AddComponent<MeshCollider>();
			return gameObject;
		}

		// Active objects only; a leading '/' restricts the first name to root objects.
		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (Transform root in Transform.mRoots)
			{
				Transform found = findIn(root, parts[0], parts.Length > 1 ? parts[1] : null, rootOnly);
				if (found != null)
					return found.gameObject;
			}
			return null;
		}

		static Transform findIn(Transform transform, string first, string rest, bool rootOnly)
		{
			if (!transform.gameObject.activeInHierarchy)
				return null;
			if (transform.name == first)
			{
				Transform found = rest == null ? transform : transform.Find(rest);
				if (found != null && found.gameObject.activeInHierarchy)
					return found;
			}
			for (int i = 0; !rootOnly && i < transform.childCount; i++)
			{
				Transform found = findIn(transform.GetChild(i), first, rest, false);
				if (found != null)
					return found;
			}
			return null;
		}

		internal void detach(Component component)
		{
			mComponents.Remove(component);
			if (component is Collider collider)
				Physics.mColliders.Remove(collider);
		}

		internal override void destroyNow()
		{
			mTransform.unlink();
			markDestroyed();
		}

		void markDestroyed()
		{
			mDestroyed = true;
			foreach (Component component in mComponents)
			{
				(component as MonoBehaviour)?.SendMessage("OnDestroy");
				component.mDestroyed = true;
				if (component is Collider collider)
					Physics.mColliders.Remove(collider);
			}
			for (int i = 0; i < mTransform.childCount; i++)
				mTransform.GetChild(i).gameObject.markDestroyed();
		}

		// Deep clone of this object, its children and their components; references between them
		// are re-pointed at the copies, as Unity does.
		internal GameObject cloneHierarchy()
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = cloneInto(map, null);
			copy.name = name + "(Clone)";
			// The copy of a child object keeps the original's world pose.
			if (mTransform.parent != null)
				copy.mTransform.setWorldPose(mTransform.position, mTransform.rotation, mTransform.lossyScale);
			foreach (Object clone in map.Values)
			{
				if (clone is Component && !(clone is Transform))
					remap(clone, map);
			}
			return copy;
		}

		GameObject cloneInto(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject copy = new GameObject(false);
			copy.name = name;
			copy.layer = layer;
			copy.mActiveSelf = mActiveSelf;
			map[this] = copy;
			foreach (Component component in mComponents)
			{
				Component clone = (Component)component.memberwiseCopy();
				map[component] = clone;
				if (clone is Transform transform)
					transform.resetHierarchy(parent);
				copy.attach(clone);
			}
			for (int i = 0; i < mTransform.childCount; i++)
				mTransform.GetChild(i).gameObject.cloneInto(map, copy.mTransform);
			return copy;
		}

		static readonly Dictionary<Type, List<FieldInfo>> mObjectFields = new Dictionary<Type, List<FieldInfo>>();

		static void remap(Object clone, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo field in objectFields(clone.GetType()))
			{
				object value = field.GetValue(clone);
				if (value is Object obj && map.TryGetValue(obj, out Object mapped))
					field.SetValue(clone, mapped);
				else if (value is Object[] array)
				{
					Object[] copy = (Object[])array.Clone();
					for (int i = 0; i < copy.Length; i++)
					{
						if (copy[i] is Object element && map.TryGetValue(element, out mapped))
							copy[i] = mapped;
					}
					field.SetValue(clone, copy);
				}
			}
		}

		static List<FieldInfo> objectFields(Type type)
		{
			if (!mObjectFields.TryGetValue(type, out List<FieldInfo> fields))
			{
				fields = new List<FieldInfo>();
				for (Type t = type; t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (typeof(Object).IsAssignableFrom(field.FieldType) || typeof(Object[]).IsAssignableFrom(field.FieldType))
							fields.Add(field);
					}
				}
				mObjectFields[type] = fields;
			}
			return fields;
		}
	}
}
