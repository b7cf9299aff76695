/*
 * A state that has a human mine inside a mine structure. onFirstInit stores the human in the mine,
 * and cancelMining extracts the human again. Each time the tick timer expires, one resource of the
 * mine's produced type is created at the human's position and stored in the mine, locked while it
 * is stored, and remembered in the save state. When the mine is exhausted, the produced resources
 * are unlocked before the mine is emptied and destroyed. end also unlocks them.
 */
using System.Collections.Generic;

using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Perform action of mining a structure.
	/// </summary>
	public class BeingStateMiningUnderground : BeingState
	{
		private MiningUndergroundSaveState mMiningSaveState = new MiningUndergroundSaveState();

		public BeingStateMiningUnderground()
		{
			mSaveState.DerivedState = mMiningSaveState;
		}

		public static BeingStateMiningUnderground create(Structure mine)
		{
			BeingStateMiningUnderground newState = new BeingStateMiningUnderground();
			newState.initState(mine);
			return newState;
		}

		private void initState(Structure mine)
		{
			mMiningSaveState.TimeLeft = GameplayConstants.MiningTime;
			mMiningSaveState.Mine = new EntityRef<Structure>(mine);
		}


		public override void end()
		{
			unlockItems();
		}

		public override void onFirstInit()
		{
			Human human = (Human)mBeing;
			// Puts the human into the mine's slots; cancelMining later reverses this with
			// extractItem.
			mMiningSaveState.Mine.Value.storeItem(mBeing, SlotType.Count);
			mMiningSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Mining);
		}

		public override void tick(float timeStep)
		{
			Human human = (Human)mBeing;
			Structure mine = mMiningSaveState.Mine.Value;

			bool mustCancelMining = false;
			bool mustDestroyMine = false;

			// For example, timeStep 0.5 with SpeedFactor 2 and efficiency 0.5 removes 0.5 from the
			// timer.
			mMiningSaveState.TimeLeft -= (timeStep * mMiningSaveState.SpeedFactor * human.getEfficiencyRatio());
			if (mMiningSaveState.TimeLeft <= 0)
			{
				mMiningSaveState.TimeLeft = GameplayConstants.MiningTime;
				Resource tool = mBeing.findTool(ResourceAttribute.Mining);
				// A missing tool, or a mine that is gone or not operational, cancels mining
				// instead of producing.
				if (tool != null && mine != null && mine.isOperational())
				{
					if (mine.getResourcesLeft() > 0)
					{
						Resource res = EntityManager.CurrentInstance.createResourceOnFloor(mMiningSaveState.Mine.Value.getStructureType().getProducedResource().getResourceType(), mBeing.getPosition());
						KnowledgeManager.CurrentInstance.onResourceAcquired(res.getResourceType(), res.getPosition());

						// Only a resource the mine accepted is locked, but unlockItems later
						// unlocks every produced resource.
						if (mine.storeItem(res, SlotType.Count))
						{
							res.setLocked(true);
						}
						mine.decreaseResourceAmount();

						addProducedResource(res);
					}

					// onUsage runs first on each completed cycle. ProducedResources stays null
					// until the first resource is produced, hence the null check.
					if (tool.onUsage(GameplayConstants.MiningToolDecay) || (mMiningSaveState.ProducedResources != null && mMiningSaveState.ProducedResources.Count >= GameplayConstants.MiningResourcesPerState) ||
						!mine.anySpaceLeft(SlotType.Resource) || mine.getResourcesLeft() <= 0)
					{
						mustCancelMining = true;
						// Exhaustion both cancels mining and destroys the mine.
						if (mine.getResourcesLeft() <= 0)
						{
							mustDestroyMine = true;
						}
					}
				}
				else
				{
					mustCancelMining = true;
				}
			}

			// if human has to do something else, cancel mining state
			if (human.hasToEat() || human.hasToDrink() || human.hasToRest() || human.hasToShelter())
			{
				mustCancelMining = true;
			}

			if (mustCancelMining)
			{
				cancelMining(human);
			}

			// This runs after cancelMining, so the human is extracted before the mine's slots are
			// emptied and the mine is destroyed.
			if (mustDestroyMine)
			{
				destroyMine(mine);
			}
		}


		/// <summary>
		/// Creates the list on first use, so a state that produced nothing keeps a null list.
		/// </summary>
		private void addProducedResource(Resource resource)
		{
			if (mMiningSaveState.ProducedResources == null)
			{
				mMiningSaveState.ProducedResources = new List<EntityRef<Resource>>();
			}
			mMiningSaveState.ProducedResources.Add(new EntityRef<Resource>(resource));
		}

		private void destroyMine(Structure mine)
		{
			// Unlocks the produced resources before emptying the mine's slots so that none stays
			// locked.
			unlockItems();
			mine.emptySlots();
			EntityManager.CurrentInstance.destroyPhysicalEntity(mine);
			MessageLog.CurrentInstance.add(StringList.get("message_mine_exhausted", mine.getName()), mine.getIcon(), null, mine);
		}

		private void unlockItems()
		{
			if (mMiningSaveState.ProducedResources != null)
			{
				for (int i=0; i<mMiningSaveState.ProducedResources.Count; i++)
				{
					mMiningSaveState.ProducedResources[i].Value.setLocked(false);
				}
			}
		}

		private void cancelMining(Human human)
		{
			// If the mine reference no longer resolves, there is nothing to extract from and the
			// human just goes idle.
			if (mMiningSaveState.Mine.Value != null)
			{
				mMiningSaveState.Mine.Value.extractItem(mBeing);
			}
			human.setIdle(AnimationType.Count);
		}

		#region class MiningUndergroundSaveState
		private class MiningUndergroundSaveState
		{
			public float TimeLeft = 0.0f;
			public EntityRef<Structure> Mine;
			public float SpeedFactor;
			public List<EntityRef<Resource>> ProducedResources;
		}
		#endregion
	}
}
