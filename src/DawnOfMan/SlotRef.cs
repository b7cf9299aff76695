/*
 * Refers to a slot by its parent physical entity and the slot's index, so it can be written as
 * "entityId:index" text. The slot is resolved lazily through the parent's getSlot; index -1 means
 * no slot and is written as "none".
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct SlotRef : StringSerializable
	{
		EntityRef<PhysicalEntity> mEntity;
		Slot mSlot; 
		int mIndex;

		public SlotRef(Slot slot)
		{
			if (slot != null)
			{
				mEntity = new EntityRef<PhysicalEntity>(slot.getParent());
				mIndex = slot.getIndex();
				mSlot = slot.getParent().getSlot(mIndex);
			}
			else
			{
				mEntity = new EntityRef<PhysicalEntity>(null);
				mSlot = null;
				mIndex = -1;
			}
		}

		public Slot Value
		{
			get
			{
				// If the parent entity no longer resolves, the slot stays null and the lookup
				// repeats on each read.
				if (mSlot == null && mIndex >= 0)
				{
					if (mEntity.Value != null)
					{
						mSlot = mEntity.Value.getSlot(mIndex);
					}
				}

				return mSlot;
			}
		}

		public string toString()
		{
			if (mEntity.Value != null)
				return mEntity.Value.getId() + ":" + mIndex;
			else
				return "none";
		}

		public void fromString(string str)
		{
			if (str != "none")
			{
				string[] parts = str.Split(':');
				int entityId;
				if (!Int32.TryParse(parts[0], out entityId))
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize slot (entity part)");

				if (!Int32.TryParse(parts[1], out mIndex))
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize slote (slot part)");

				// For "40:2" the entity id is 40 and the index 2; the slot is fetched on the next
				// Value read.
				mEntity = new EntityRef<PhysicalEntity>(entityId);
				mSlot = null;
			}
			else
			{
				mEntity = new EntityRef<PhysicalEntity>(null);
				mSlot = null;
				mIndex = -1;
			}
		}


	}
}
