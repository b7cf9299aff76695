/*
 * Task that fills a performer with water from either a terrain bank or a well structure. The
 * initState overload used decides the source: the bank overload stores a BankRef, and the
 * structure overload stores an entity reference and rejects structures without the Well flag.
 * Later queries branch on which source was set, and the task ends when the first performer has no
 * free resource slot.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using System;
	using MeldeMex;

	public class TaskExtractWater : Task
	{
		private ExtractWaterState mExtractWaterState = new ExtractWaterState();
		public TaskExtractWater() => mTaskSaveState.DerivedState = mExtractWaterState;

		public void initState(int id, BankRef bank)
		{
			initState(id, bank.getPosition());
			mExtractWaterState.Bank = bank;
		}

		public void initState(int id, Structure structure)
		{
			initState(id, structure.getPosition());
			mExtractWaterState.Structure = new EntityRef<Structure>(structure);
			// The structure reference is assigned before the Well check, so when the exception is
			// thrown the reference is already in the state.
			if (!structure.hasAnyFlag(EntityFlags.Well))
				throw new Exception("Trying to extract water from structure that is not well: " + structure.getName());
		}

		public override BeingState createState()
		{
			// Here the structure wins whenever its value is non-null, and the bank is used
			// otherwise.
			if (mExtractWaterState.Structure.Value != null)
				return BeingStateExtractingWater.create(mExtractWaterState.Structure.Value, true);
			else
				return BeingStateExtractingWater.create(mExtractWaterState.Bank);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.ExtractWater);
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.ExtractWater);
		}

		public override bool isDone()
		{
			return !getFirstPerformer().anySpaceLeft(SlotType.Resource);
		}

		public override string getTargetDescription()
		{
			// Description, icon and targetting test the bank first, while createState tests the
			// structure first; the two orders agree when only one source has been set.
			if (mExtractWaterState.Bank != null)
				return StringList.get("bank");
			else
				return mExtractWaterState.Structure.Value.getName();
		}

		public override Texture2D getTargetIcon()
		{
			if (mExtractWaterState.Bank != null)
				return EntityTypeConstants.CurrentInstance.getWaterType().getIcon();
			else
				return mExtractWaterState.Structure.Value.getIcon();
		}

		public override bool isTargetting(TaskTarget taskTarget)
		{
			if (mExtractWaterState.Bank != null)
				return mExtractWaterState.Bank.isEquivalent(taskTarget.getTerrainRef());
			else
				return mExtractWaterState.Structure.Value == taskTarget.getEntity();
		}

		public override TerrainRef getTargetTerrainRef()
		{
			// For a well-based task this returns null, since Bank is set only by the bank
			// overload.
			return mExtractWaterState.Bank;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.ExtractWater;
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mExtractWaterState.Structure.Value;
		}

		public override bool isChildDoable()
		{
			return true;
		}

		private class ExtractWaterState
		{
			public BankRef Bank = null;
			public EntityRef<Structure> Structure;
		};
	}
}
