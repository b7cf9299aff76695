/*
 * Keeps an ordered, growable list of EntityRef<T> values, so each element is resolved by id when
 * read and reads as null once its entity is destroyed. Only the first mCount array slots are live;
 * the array doubles when full, and only that live prefix is serialized.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	// Handy class for managing entities
	public class EntityList<T> : SelfSerializable where T : Entity
	{
		const int MinElements = 2;

		EntityRef<T>[] mEntities;
		int mCount = 0;

		public EntityList()
		{
		}

		public EntityList(EntityList<T> list)
		{
			if (list.mEntities != null)
			{
				mEntities = new EntityRef<T>[list.mEntities.Length];
				// The array is copied, so adds and removals on either list leave the other
				// unchanged.
				Array.Copy(list.mEntities, mEntities, mEntities.Length);
			}
			mCount = list.mCount;
		}

		/// <summary>
		/// Storage starts at 2 slots and doubles when full: a third add grows 2 to 4, a fifth grows
		/// 4 to 8. EntityRef casts the entity to T, which throws if it is not a T.
		/// </summary>
		public void add(Entity entity)
		{
			if(mEntities == null || mEntities.Length == 0)
			{
				mEntities = new EntityRef<T>[MinElements];
			}
			else if(mEntities.Length <= mCount)
			{
				// resize
				Array.Resize<EntityRef<T>>(ref mEntities, mEntities.Length*2);
			}
			mEntities[mCount] = new EntityRef<T>(entity);
			mCount++;
		}

		public T this[int i]
		{
			get
			{
				return mEntities[i].Value;
			}
			set
			{
				mEntities[i] = new EntityRef<T>(value);
			}
		}
		
		public bool contains(T entity)
		{
			for(int i = 0; i < mCount; i++)
			{
				if (entity == mEntities[i].Value)
				{
					return true;
				}
			}
			return false;
		}

		public void removeAt(int index)
		{
			// Later entries shift down one place to keep the order, and the freed last slot is
			// reset to an empty reference.
			for(int i = index; i < mCount-1; i++)
			{
				mEntities[i] = mEntities[i+1];
			}
			mCount--;
			mEntities[mCount] = new EntityRef<T>();
		}

		public void clear()
		{
			// Only the count is reset; the old references stay in the array until add overwrites
			// them.
			mCount = 0;
		}
		
		public int Count
		{
			get
			{
				return mCount;
			}
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			mEntities = (EntityRef<T>[])BaseTypeUtil.deserializeBaseTypeCollection(deserializerState.getNode(), typeof(EntityRef<T>[]));
			mCount = mEntities.Length;
		}
		
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			EntityRef<T>[] copy = null;
			// An empty list writes nothing.
			if(mEntities != null && mCount > 0)
			{
				copy = new EntityRef<T>[mCount];
				Array.Copy(mEntities, copy, mCount);
				serializer.serializeBaseTypeArray(serializerState.getPropertyName(), copy, serializerState.getIndentation());
			}
		}

		public override string ToString()
		{
			string str = "";
			for(int i = 0; i < mCount; i++)
			{
				str += mEntities[i].Value.getName() + " ";
			}
			return str;
		}
	}
}
