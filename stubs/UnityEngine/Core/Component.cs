// Stand-in for UnityEngine's Component: the base of everything attached to a GameObject.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject => mGameObject;
		public Transform transform => mGameObject.transform;

		// A component shares its GameObject's name, as in Unity.
		internal override string getName() => mGameObject != null ? mGameObject.name : base.getName();
		internal override void setName(string value) { if (mGameObject != null) mGameObject.name = value; else base.setName(value); }

		public T GetComponent<T>() => mGameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => mGameObject.GetComponentInChildren<T>();

		// Unity never destroys a Transform on its own.
		internal override void destroyNow()
		{
			if (this is Transform)
				return;
			mGameObject?.detach(this);
			(this as MonoBehaviour)?.SendMessage("OnDestroy");
			base.destroyNow();
		}
	}
}
