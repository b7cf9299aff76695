/*
 * A saveable handle to a bank that stores only its list index. Each call resolves the index
 * through the current BankManager. Two handles are equivalent when their indices match, and a
 * handle never reports itself as destroyed.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class BankRef : TerrainRef
	{
		class SaveState
		{
			public int BankIndex;
		}
		SaveState mSaveState = new SaveState();

		public BankRef() : base() {}

		public BankRef(int minableIndex)
		{
			mSaveState.BankIndex = minableIndex;
		}

		/// <summary>
		/// Looks the bank up on every call, so the handle only stays valid while BankManager holds
		/// a bank at that index.
		/// </summary>
		public Bank getBank()
		{
			return BankManager.CurrentInstance.getBank(mSaveState.BankIndex);
		}

		public override void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}


		/// <summary>
		/// Only another BankRef with the same index matches. Any other TerrainRef type returns
		/// false.
		/// </summary>
		public override bool isEquivalent(TerrainRef terrainRef)
		{
			BankRef bankRef = terrainRef as BankRef;
			if(bankRef != null)
				return bankRef.mSaveState.BankIndex == mSaveState.BankIndex;
			return false;
		}

		public override Vector3 getPosition()
		{
			return getBank().getPosition();
		}

		public override string getName()
		{
			return StringList.get("bank");
		}

		public override bool isDestroyed()
		{
			return false;
		}
	}
}
