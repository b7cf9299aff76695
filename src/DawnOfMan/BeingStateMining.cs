/*
 * A state that has a human mine a minable resource deposit on open ground. The constructor
 * attaches the nested save record to mSaveState.DerivedState, so the target, timer, speed factor
 * and mined count are kept in the save state. create fills that record, onFirstInit records the
 * tool speed factor, and onInit starts the looping mining animation and shows the mining tool.
 * Each tick runs down a timer, and each time it expires one resource entity is spawned beside the
 * human. The human then goes idle if any stop condition holds.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Perform action of mining a minable.
	/// </summary>
	public class BeingStateMining : BeingState
	{
		/// <summary>
		/// Holds every value this state needs across ticks, reached through the base save state.
		/// </summary>
		private MiningSaveState mMiningSaveState = new MiningSaveState();

		public BeingStateMining()
		{
			mSaveState.DerivedState = mMiningSaveState;
		}

		public static BeingStateMining create(MinableRef minableRef, ResourceType resourceType)
		{
			BeingStateMining newState = new BeingStateMining();
			newState.initState(minableRef, resourceType);
			return newState;
		}

		private void initState(MinableRef minableRef, ResourceType resourceType)
		{
			mMiningSaveState.TimeLeft = GameplayConstants.MiningTime;
			mMiningSaveState.MinableRef = minableRef;
			mMiningSaveState.ResourceType = new EntityTypeRef<ResourceType>(resourceType);
		}

		public override void onInit()
		{
			Human human = (Human)mBeing;
			human.playAnimation(AnimationType.Mining, WrapMode.Loop, AudioList<AudioListGame>.Instance.Mining);
			human.setActiveProp(mBeing.findToolType(ResourceAttribute.Mining), null, null);
		}

		public override void onFirstInit()
		{
			Human human = (Human)mBeing;
			mMiningSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Mining);
		}

		public override void tick(float timeStep)
		{
			Human human = (Human)mBeing;

			// The countdown is scaled by tool speed and human efficiency; for example, timeStep
			// 0.5 with SpeedFactor 2 and efficiency 0.5 removes 0.5 from the timer.
			mMiningSaveState.TimeLeft -= (timeStep * mMiningSaveState.SpeedFactor * human.getEfficiencyRatio());
			if (mMiningSaveState.TimeLeft <= 0)
			{
				// The timer is reset to the full duration, so any overshoot below zero is dropped
				// rather than carried into the next cycle.
				mMiningSaveState.TimeLeft = GameplayConstants.MiningTime;
				Minable minable = mMiningSaveState.MinableRef.getMinable();
				Resource tool = mBeing.findTool(ResourceAttribute.Mining);
				if (tool != null)
				{
					if (minable.getAmount() > 0)
					{
						Vector3 offset = MeldeMex.Constants.Vector3Zero;
						ResourceType resourceType = mMiningSaveState.ResourceType.Value;
						if (!resourceType.hasAnyFlag(EntityFlags.VeryHeavy))
						{
							// Spawn points alternate sides and spread outward: counts 0, 1, 2 and
							// 3 give offsets of -1, +1, -2 and +2 times the right vector. Very
							// heavy resources skip this and spawn at the human's position.
							offset = mBeing.getRight() * (mMiningSaveState.MinedResources / 2 + 1);
							if (mMiningSaveState.MinedResources % 2 == 0)
							{
								offset = -offset;
							}
						}
						EntityManager.CurrentInstance.generateEntities(new EntityAmounts(resourceType), mBeing.getPosition() + offset, mBeing);
						minable.decreaseAmount(1);
						mMiningSaveState.MinedResources++;

						GameGuiManager.CurrentInstance.requestRefresh(mMiningSaveState.MinableRef);
					}

					// onUsage is evaluated first, so the tool is worn on every completed cycle,
					// even when the minable was already empty.
					if (tool.onUsage(GameplayConstants.MiningToolDecay) || mMiningSaveState.MinedResources >= GameplayConstants.MiningResourcesPerState ||
						minable.getAmount() <= 0 || !human.anySpaceLeft(SlotType.Resource) || human.hasToDrink() || human.hasToEat() || human.hasToRest() || human.hasToShelter())
					{
						human.setIdle(AnimationType.Count);
					}
				}
				else
				{
					// Without a mining tool nothing is mined and the state ends.
					human.setIdle(AnimationType.Count);
				}
			}
		}

		#region class MiningSaveState
		private class MiningSaveState
		{
			public MinableRef MinableRef;
			public float TimeLeft;
			public EntityTypeRef<ResourceType> ResourceType;
			/// <summary>
			/// Starts at 1 so the timer still runs if onFirstInit has not set it.
			/// </summary>
			public float SpeedFactor = 1.0f;
			public int MinedResources = 0;
		}
		#endregion
	}
}
