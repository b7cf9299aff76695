/*
 * Has a human cook a resource at a structure. onInit starts the structure's fire and either stores
 * the human inside an interior structure or moves it to the structure's next human anchor. Each
 * tick adds to progress until it exceeds 30 seconds; then the fire ends, the resource is marked
 * cooked and the state switches straight into eating it. If the structure or resource disappears,
 * a being stored inside is extracted and the state goes idle.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateCooking : BeingState
	{
		public const float Time = 30.0f;
		private CookingSaveState mCookingSaveState = new CookingSaveState();
		
		public BeingStateCooking() { mSaveState.DerivedState = mCookingSaveState; }

		public static BeingStateCooking create(Structure structure, Resource resource)
		{
			BeingStateCooking beingState = new BeingStateCooking();
			beingState.initState(structure, resource);
			return beingState;
		}
		
		public void initState(Structure structure, Resource resource)
		{
			mCookingSaveState.Structure = new EntityRef<Structure>(structure);
			mCookingSaveState.Resource = new EntityRef<Resource>(resource);
		}

		public override void onInit()
		{
			Human human = (Human)mBeing;
			human.playAnimation(AnimationType.Cooking, WrapMode.Loop);
			if (human.isActive())
				mBeing.setActiveProp(EntityTypeConstants.CurrentInstance.getCookingProp());

			mCookingSaveState.Structure.Value.startFire();

			Structure structure = mCookingSaveState.Structure.Value;
			if (mCookingSaveState.Structure.Value.getStructureType().isInterior())
			{
				// BeingDeactivated is saved, so a repeated onInit does not store the being a
				// second time; storing throws when the structure has no free slot.
				if (!mCookingSaveState.BeingDeactivated)
				{
					if (!structure.storeItem(mBeing, SlotType.Count))
						throw new Exception("Trying to cook indoors in a building with no free slots: " + mBeing.getName() + " at " + structure.getName());
					
					mCookingSaveState.BeingDeactivated = true;
				}
			}
			else
			{
				GameObject humanAnchor = mCookingSaveState.Structure.Value.nextHumanAnchor();
				if (humanAnchor != null)
					mBeing.setTransform(humanAnchor.transform.position, humanAnchor.transform.forward);
			}
		}

		public override void tick(float timeStep)
		{
			if (canCook())
			{
				mCookingSaveState.Progress += timeStep;

				// Progress is plain elapsed time against the fixed 30 seconds, not scaled by any
				// tool factor.
				if (mCookingSaveState.Progress > Time)
				{
					mCookingSaveState.Structure.Value.fireDone();

					Resource resource = mCookingSaveState.Resource.Value;
					resource.setCooked();
					mBeing.setState(BeingStateEating.create(resource));
				}
			}
			else
			{
				// A being stored inside the building is inactive and is taken out before going
				// idle.
				if (!mBeing.isActive())
					mCookingSaveState.Structure.Value.extractItem(mBeing);

				mBeing.setIdle(AnimationType.Count, 0.0f);
			}
		}

		public override bool isRecovering() { return true; }

		private bool canCook()
		{
			return mCookingSaveState.Structure.Value != null && mCookingSaveState.Resource.Value != null;
		}

		private class CookingSaveState
		{
			public EntityRef<Structure> Structure;
			public EntityRef<Resource> Resource;
			public float Progress = 0.0f;
			public bool BeingDeactivated = false;
		}
	}
}
