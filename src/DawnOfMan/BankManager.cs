/*
 * Owns the list of banks built from the terrain's bank definitions and refills their fish and mud
 * on each tick. It answers ray and proximity queries with BankRef handles that carry a list index.
 * init needs TerrainManager to already hold its bank definitions. Every query scans all banks
 * linearly, and findBanks returns its matches ordered nearest first. Serialization writes only
 * banks that are below full.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class BankManager : TransientSingleton<BankManager>, SelfSerializable
	{
		class SaveState
		{
			public List<Bank> ModifiedBanks;
		}
		SaveState mSaveState = new SaveState();

		const int MinConsecutiveNodes = 10;
		const int MaxConsecutiveNodes = 15;

		List<Bank> mBanks = new List<Bank>();

		public BankManager() : base()
		{
			mBanks = new List<Bank>();
		}

		/// <summary>
		/// Each bank's index is taken from mBanks.Count, so it matches the bank's list position.
		/// BankRef relies on this to resolve the bank.
		/// </summary>
		public void init()
		{
			List<BankDefinition> bankDefs = TerrainManager.CurrentInstance.getBanks();
			for(int i = 0; i < bankDefs.Count; ++i)
			{
				Bank bank = new Bank(mBanks.Count, bankDefs[i].Spline1, bankDefs[i].Spline2, bankDefs[i].LakeCenter);
				if(bank.validate())
					mBanks.Add(bank);
			}
		}

		public override void destroy()
		{
			base.destroy();
		}

		/// <summary>
		/// Fish gain timeStep/7200 and mud gain timeStep/2400, so an empty bank refills after 7200
		/// or 2400 time units. Both amounts clamp at 1.
		/// </summary>
		public void tick(float timeStep)
		{
			int count = mBanks.Count;
			for(int i = 0; i < count; ++i)
			{
				Bank bank = mBanks[i];

				// fish refresh in ~2 hours
				bank.increaseFishAmount(timeStep / 7200f);
				bank.increaseMudAmount(timeStep / 2400f); // mud refreshes much faster because it's plentyful
			}
		}

		/// <summary>
		/// Terrain is included in the mask so it can block the ray, but only a first hit on the
		/// water plane within 200 units counts. That hit point is mapped to the bank with the
		/// nearest center.
		/// </summary>
		public BankRef bankCast(Ray ray)
		{
			RaycastHit hitInfo;
			if(Physics.Raycast(ray, out hitInfo, 200f, TerrainConstants.WaterPlaneLayerMask | TerrainConstants.TerrainLayerMask))
			{
				if(hitInfo.collider.gameObject.layer == TerrainConstants.WaterPlaneLayerIndex)
					return findNearest(hitInfo.point);
			}
			return null;
		}

		/// <summary>
		/// Excludes the given bank by reference. Other banks are kept only if their squared center
		/// distance is strictly below radius squared.
		/// </summary>
		public List<BankRef> findSameNearbyBanks(BankRef bankRef, float radius)
		{
			int bankCount = mBanks.Count;
			float radiusSqr = radius * radius;
			
			List<BankRef> result = new List<BankRef>();

			Vector3 bankRefPosition = bankRef.getBank().getPosition();
			for(int i = 0; i < bankCount; i++)
			{
				if(bankRef.getBank() != mBanks[i])
				{
					float distance = (mBanks[i].getPosition() - bankRefPosition).sqrMagnitude;
					if(distance < radiusSqr)
						result.Add(new BankRef(i));
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null when there are no banks. On equal distances, the lower index wins because
		/// the comparison is strict.
		/// </summary>
		public BankRef findNearest(Vector3 position)
		{
			float minDist = float.MaxValue;
			BankRef result = null;
			int count = mBanks.Count;
			for(int i = 0; i < count; ++i)
			{
				float dist = (mBanks[i].getPosition() - position).sqrMagnitude;
				if(dist < minDist)
				{
					minDist = dist;
					result = new BankRef(i);
				}
			}

			return result;
		}

		public List<BankRef> findFishableBanks(Vector3 position, float radius)
		{
			return findBanks (position, radius, bankHasFish);
		}

		public List<BankRef> findMudBanks(Vector3 position, float radius)
		{
			return findBanks (position, radius, bankHasMud);
		}

		public List<BankRef> findWaterBanks(Vector3 position, float radius)
		{
			return findBanks (position, radius, bankHasWater);
		}

		/// <summary>
		/// Keeps the result sorted nearest first by insertion. Each comparison recomputes the
		/// distance of the entries already listed. A null predicate accepts every bank.
		/// </summary>
		public List<BankRef> findBanks(Vector3 position, float radius, BankResourcePredicate predicate = null)
		{
			List<BankRef> result = new List<BankRef>();

			int count = mBanks.Count;
			for(int i = 0; i < count; ++i)
			{
				if(predicate != null && !predicate(mBanks[i]))
					continue;
				
				float dist = mBanks[i].calculateDistance(position);
				
				if(dist < radius)
				{
					BankRef bankRef = new BankRef(mBanks[i].getIndex());

					bool sortedInsert = false;

					for(int j = 0; j < result.Count; ++j)
					{
						float existingDist = result[j].getBank().calculateDistance(position);
						if(dist < existingDist)
						{
							result.Insert(j, bankRef);
							sortedInsert = true;
							break;
						}
					}

					if(!sortedInsert)
						result.Add(bankRef);
				}
			}

			return result;
		}		

		/// <summary>
		/// A bank needs more than 0.332 fish (or mud, below) to be offered to the search.
		/// </summary>
		bool bankHasFish(Bank bank)
		{
			return bank.getFishAmount() > 0.332f;
		}
		
		bool bankHasMud(Bank bank)
		{
			return bank.getMudAmount() > 0.332f;
		}		

		bool bankHasWater(Bank bank)
		{
			return true;
		}

		public Bank getBank(int index)
		{
			return mBanks[index];
		}

		public int getBankCount()
		{
			return mBanks.Count;
		}

		/// <summary>
		/// Collects the banks that are below full right before writing them.
		/// </summary>
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			mSaveState.ModifiedBanks = getModifiedBanks();
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		/// <summary>
		/// Adds the amount to every bank, and each bank clamps its fish at 1.
		/// </summary>
		public void boostFish(float amount)
		{
			int count = mBanks.Count;
			for(int i = 0; i < count; ++i)
			{
				mBanks[i].increaseFishAmount(amount);
			}
		}

		public List<Bank> getModifiedBanks()
		{
			List<Bank> result = new List<Bank>();

			int bankCount = mBanks.Count;

			for(int i = 0; i < bankCount; ++i)
			{
				Bank bank = mBanks[i];
				if(bank.isModified())
					result.Add(bank);
			}

			return result;
		}
	}
}
