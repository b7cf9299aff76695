using System;
using MeldeMex;

namespace DawnOfMan
{
	///---------------------------------
	/// EntityRef<T>
	///---------------------------------
	/// @brief A reference to an Entity, it holds the Id to ensure that the referenced entity is always the one expected.
	/// If an entity is destroyed value is reset to null.
	public struct EntityRef<T> : StringSerializable where T : Entity
	{
		T mEntity;
		int mId;
		
		public EntityRef(Entity entity)
		{
			mEntity = (T)entity;
			if (entity != null)
			{
				mId = entity.getId();
			}
			else
			{
				mId = 0;
			}
		}

		public EntityRef(int id)
		{
			mId = id;
			mEntity = null;
		}

		public T Value
		{
			get
			{
				// Only references created by id or loaded from a string are looked up here. A
				// lookup miss zeroes the id permanently.
				if(mEntity == null)
				{
					if(mId > 0)
					{
						mEntity = (T)TransientSingleton<EntityManager>.CurrentInstance.findById(mId);
						if(mEntity == null)
							mId = 0;
					}
				}
				else
				{
					// A cached entity that has since been destroyed clears both fields, so later
					// reads return null.
					checkValid();
				}
				
				return mEntity;
			}
			set
			{
				mEntity = value;
				if (value != null)
				{
					mId = mEntity.getId();
				}
				else
				{
					mId = 0;
				}
			}
		}

		public string toString()
		{
			if (mEntity != null)
			{
				// Serializes 0 for a destroyed entity instead of its old id.
				checkValid();
			}
			return mId.ToString();
		}

		public void fromString(string str)
		{
			if (!Int32.TryParse(str, out mId))
			{
				throw new Exception("String '" + str + "' is not a valid int, trying to deserialize entity of type: " + typeof(T).Name);
			}
			mEntity = null;
		}

		void checkValid()
		{
			if(mEntity.isDestroyed())
			{
				mEntity = null;
				mId = 0;
			}
		}

		public override string ToString()
		{
			if(mEntity != null)
				return mEntity.getName() + ":" + mId;
			else
				return "null:" + mId;
		}
	}
}
