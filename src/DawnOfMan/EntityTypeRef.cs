/*
 * Refers to an entity type by its string id, resolving it lazily through the current
 * EntityTypeManager and caching the result. Unlike the entity references, an id that no longer
 * resolves throws instead of reading as null.
 */
using MeldeMex;
using System;

namespace DawnOfMan
{
	///---------------------------------
	/// EntityTypeRef<T>
	///---------------------------------
	/// @brief A reference to an EntityType.
	public struct EntityTypeRef<T> : StringSerializable where T : EntityType
	{
		T mEntityType;
		string mId;

		public class State
		{
			public string EntityType;
		}

		public EntityTypeRef(string id)
		{
			mId = id;
			mEntityType = null;
		}
		
		public EntityTypeRef(EntityType entityType)
		{
			mId = entityType.getId();
			mEntityType = (T)entityType;
		}


		public string toString()
		{
			return mId;
		}

		public void fromString(string str)
		{
			// Null or empty text gives a null id, which Value returns as null without a lookup.
			mId = null;
			if (str != null && str.Length > 0)
			{
				mId = str;
			}
			mEntityType = null;
		}

		public T Value
		{
			get
			{
				if (mEntityType == null && mId != null)
				{
					mEntityType = (T)TransientSingleton<EntityTypeManager>.CurrentInstance.findById(mId);
					if (mEntityType == null)
					{
						throw new Exception("Could not find entity type: '" + mId + "'");
					}
				}
				return mEntityType;
			}
			set
			{
				// Setting null clears the id as well, so toString then returns null.
				mEntityType = value;
				if (mEntityType != null)
				{
					mId = mEntityType.getId();
				}
				else
				{
					mId = null;
				}
			}
		}

		public string getId()
		{
			return mId;
		}

		public override string ToString()
		{
			if(mEntityType != null)
				return mEntityType.getName() + ":" + mId;
			else
				return "null:" + mId;
		}
	}
}
