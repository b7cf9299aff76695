using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Loads from the Resources folder. load reports a missing resource as an error and tryLoad
	/// does not; both then return null.
	/// </summary>
	public static class ResourceUtil
	{
		public static T load<T>(string path) where T : Object
		{
			T resource = Resources.Load<T>(path);
			if (resource == null)
			{
				Debug.LogError("Could not load resource: " + path);
			}

			return resource;
		}

		public static T tryLoad<T>(string path) where T : Object
		{
			return Resources.Load<T>(path);
		}

		/// <summary>
		/// A copy of the loaded resource, or null when there is none.
		/// </summary>
		public static T instantiate<T>(string path) where T : Object
		{
			T resource = load<T>(path);
			if (resource == null)
			{
				return null;
			}

			return Object.Instantiate(resource);
		}
	}
}
