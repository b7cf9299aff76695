/*
 * Task in which a performer digs mud from a terrain bank. The task's terrain reference is treated
 * as a BankRef and a mud-extracting being state does the work. The task ends when the bank's mud
 * amount is 0.332 or less, or when the first performer has no free resource slot.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class TaskExtractMud : TaskTerrain
	{
		public TaskExtractMud()
		{ }

		public override void init()
		{
			base.init();
		}

		public override BeingState createState()
		{
			// The cast assumes the terrain reference is a BankRef; any other kind of reference
			// throws InvalidCastException here and in isDone.
			return BeingStateExtractingMud.create((BankRef)mTerrainSaveState.TerrainRef);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.ExtractMud);
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.ExtractMud);
		}

		public override bool isDone()
		{
			BankRef bank = (BankRef)mTerrainSaveState.TerrainRef;
			// Either condition alone ends the task, so a performer who is full stops even while
			// mud remains.
			return bank.getBank().getMudAmount() <= 0.332f || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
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
			return TaskPriorityGroup.CollectMaterials;
		}

		public override bool isChildDoable()
		{
			return true;
		}
	}
}
