using System.Collections.Generic;

namespace DawnOfMan
{
	/// <summary>
	/// Unity objects created at run time by their owner, destroyed together when it goes.
	/// </summary>
	public class ObjectList<T> where T : UnityEngine.Object
	{
		private List<T> mObjects = new List<T>();

		public void add(T obj)
		{
			mObjects.Add(obj);
		}

		public void add(T[] objects)
		{
			mObjects.AddRange(objects);
		}

		public T getObject(int index)
		{
			return mObjects[index];
		}

		public int getObjectCount()
		{
			return mObjects.Count;
		}

		public void destroy()
		{
			for (int i = 0; i < mObjects.Count; i++)
			{
				UnityEngine.Object.Destroy(mObjects[i]);
			}
			mObjects.Clear();
		}
	}
}
