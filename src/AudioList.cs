/*
 * Lazily creates one instance per audio list type T on first access of Instance by instantiating
 * the resource prefab named "Audio/Prefab" plus T's name, then keeping it under a shared root
 * object.
 */
using MeldeMex;
using UnityEngine;

public class AudioList<T> : MonoBehaviour
{
	// Instance
	private static T mList;

	public static T Instance
	{
		get
		{
			if ( mList == null )
			{
				string prefab = "Audio/Prefab" + typeof( T ).Name;

				GameObject instance = ResourceUtil.instantiate<GameObject>( prefab );
				instance.name = typeof( T ).Name;
				mList = instance.GetComponent<T>();
				
				// The leading slash makes Find match only a root-level AudioLists object, so the
				// first list loaded creates the root and later lists reuse it.
				GameObject lists = GameObject.Find( "/AudioLists" );

				if ( lists == null )
				{
					lists = new GameObject();
					lists.name = "AudioLists";
				}

				instance.transform.parent = lists.transform;
			}

			return mList;
		}
	}
}
