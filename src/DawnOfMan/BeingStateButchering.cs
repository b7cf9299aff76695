/*
 * Runs a human's butchering of a carcass, keeping the target being and a timer in a derived save
 * object. Each tick advances the timer by the elapsed time scaled by the butchering tool's speed
 * factor. Once the timer passes the butcher time, it extracts up to five resources from the
 * carcass and spawns them beside the butcher. The state goes idle when the carcass or tool is
 * missing, when the tool's usage call returns true, or when the carcass is emptied or the human
 * has a pressing need.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateButchering : BeingState
	{
		public const int ChunkResources = 5;
		private ButcheringSaveState mButcheringSaveState = new ButcheringSaveState();
		
		/// <summary>
		/// Attaches the derived data to the base save state, so the target and timer are kept in
		/// this state's save data.
		/// </summary>
		public BeingStateButchering() { mSaveState.DerivedState = mButcheringSaveState; }

		public static BeingStateButchering create(Being being)
		{
			BeingStateButchering beingState = new BeingStateButchering();
			beingState.initState(being);
			return beingState;
		}
		
		public void initState(Being being)
		{
			mButcheringSaveState.ButcheredBeing = new EntityRef<Being>(being);
		}

		public override void onInit()
		{
			mBeing.playAnimation(AnimationType.Butchering, WrapMode.Loop);
			mBeing.setActiveProp(mBeing.findToolType(ResourceAttribute.Butchering));
		}

		public override void onFirstInit()
		{
			Human human = (Human)mBeing;
    
			Human otherPerformer = null;
			// With another performer nearby, the human is moved to a random flat direction around
			// the carcass at its target distance and turned by -dir, which faces back toward the
			// carcass.
			if (human.isNearOtherPerformer(ref otherPerformer))
			{
				Being being = mButcheringSaveState.ButcheredBeing.Value;
				Vector3 dir = RandomGenerator.Instance.randomFlatDirection();
				Vector3 targetPos = GameUtil.floorPosition(being.getPosition() + dir * being.getTargetDistance());
				human.setTransform(targetPos, -dir);
			}
		}

		public override void tick(float timeStep)
		{
			Human human = (Human)mBeing;
			Resource tool;
			if (canButcher(out tool))
			{
				Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
				if (!butcheredBeing.isTransitioning())
				{
					// Example: a tool with speed factor 2 doubles the rate, so each chunk takes
					// half the butcher time.
					mButcheringSaveState.Time += timeStep * tool.getResourceType().getSpeedFactor(ResourceAttribute.Butchering);
					if (mButcheringSaveState.Time > GameplayConstants.ButcherTime)
					{
						// The timer restarts from zero, and any overshoot past the threshold is
						// dropped rather than carried into the next chunk.
						mButcheringSaveState.Time = 0.0f;
						int emptySlots = mBeing.countEmptySlots(SlotType.Resource);
						int numResources = emptySlots > 0 ? emptySlots : ChunkResources;
						butcher(butcheredBeing, numResources);
						// When onUsage returns true the human goes idle and loses the prop, and
						// hasToStopButchering is not consulted.
						if (tool.onUsage(1))
						{
							human.setIdle(AnimationType.Count, 0.0f);
							human.setActiveProp(null);
						}
						else if (hasToStopButchering())
						{
							human.setIdle(AnimationType.Count, 0.0f);
						}
					}
				}
			}
			else
			{
				human.setIdle(AnimationType.Count, 0.0f);
			}
		}

		private bool canButcher(out Resource tool)
		{
			Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
			// A carcass whose extractable resources are null is treated as finished;
			// hasToStopButchering uses the same test after each chunk.
			if (butcheredBeing == null || butcheredBeing.getExtractableResources() == null)
			{
				tool = null;
				return false;
			}
			tool = mBeing.findTool(ResourceAttribute.Butchering);
			if (tool == null)
			{
				return false;
			}
			return true;
		}

		private bool hasToStopButchering()
		{
			Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
			if (butcheredBeing != null && butcheredBeing.getExtractableResources() == null)
				return true;
			
			Human human = (Human)mBeing;
			return human.hasToDrink() || human.hasToEat() || human.hasToRest() || human.hasToShelter();
		}

		private void butcher(Being butcheredBeing, int count)
		{
			EntityAmounts amounts = new EntityAmounts();
			// Pulls at most ChunkResources items and stops at the first null, so a nearly empty
			// carcass gives a partial or empty batch.
			for (int i = 0; i < ChunkResources; i++)
			{
				ResourceType resource = butcheredBeing.extractResource();
				if (resource != null)
					amounts.add(resource);
				else
					break;
			}
			// Resources appear at the butcher's right-hand side, and nothing is generated for an
			// empty batch.
			if (!amounts.isEmpty())
				EntityManager.CurrentInstance.generateEntities(amounts, mBeing.getPosition() + mBeing.getRight(), mBeing);
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mButcheringSaveState.ButcheredBeing.Value;
		}

		private class ButcheringSaveState
		{
			public float Time = 0.0f;
			public EntityRef<Being> ButcheredBeing;
		}
	}
}
