/*
 * Task that fishes at a terrain bank. A fishing being state does the work and the Fishing
 * attribute applies. The task ends when the bank's fish amount is 0.332 or less, or when the first
 * performer has no free resource slot.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class TaskFish : TaskTerrain
	{
		public TaskFish()
		{ }

		public override BeingState createState()
		{
			return BeingStateFishing.create((BankRef)mTerrainSaveState.TerrainRef);
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Fishing;
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Fish);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Fish);
		}

		public override bool isDone()
		{
			BankRef bank = (BankRef)mTerrainSaveState.TerrainRef;
			// Either condition alone ends the task, so a performer who is full stops even while
			// fish remain.
			return bank.getBank().getFishAmount() <= 0.332f || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
		}

		public override string getTargetDescription()
		{
			return StringList.get("bank");
		}

		public override Texture2D getTargetIcon()
		{
			return GlobalResources.getIcon(Icon.Bank);
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Fish;
		}
	}
}
