/*
 * Refers to a task by id, resolving it lazily through the current TaskManager and caching it. A
 * destroyed cached task, or an id that no longer resolves, resets the reference to null and id 0.
 */
using MeldeMex;
using System;

namespace DawnOfMan
{
	public struct TaskRef : StringSerializable
	{
		Task mTask;
		int mId;

		public TaskRef(Task task)
		{
			if (task != null)
			{
				mId = task.getId();
				mTask = task;
			}
			else
			{
				mId = 0;
				mTask = null;
			}
		}

		public Task Value
		{
			get
			{
				if (mTask == null)
				{
					if (mId > 0)
					{
						mTask = TransientSingleton<TaskManager>.CurrentInstance.findById(mId);
						if (mTask == null)
							mId = 0;
					}
				}
				else
				{
					checkValid();
				}
				
				return mTask;
			}
			set
			{
				mTask = value;
				if (value != null)
				{
					mId = mTask.getId();
				}
				else
				{
					mId = 0;
				}
			}
		}

		public string toString()
		{
			// Writes the stored id without checking the task, so a destroyed task is only noticed
			// on a Value read.
			return mId.ToString();
		}

		public void fromString(string str)
		{
			if (!Int32.TryParse(str, out mId))
			{
				throw new Exception("String '" + str + "' is not a valid int, trying to deserialize task");
			}
			mTask = null;
		}
		
		void checkValid()
		{
			if (mTask.isDestroyed())
			{
				mTask = null;
				mId = 0;
			}
		}
	}
}
