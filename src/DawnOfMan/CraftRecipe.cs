/*
 * Holds one queued crafting job: its recipe, id, ready flag, normalized progress and the task
 * doing the work, all kept in a serializable save state. CraftQueue marks it ready and then drives
 * increaseProgress, which refuses to advance until then. createTask asks the task manager for a
 * craft task; laborless continuous recipes with a single input also request extra input stock.
 */
using UnityEngine;
using System;

using MeldeMex;

namespace DawnOfMan
{
	public class CraftRecipe : SelfSerializable
	{
		/// <summary>
		/// Cap on extra units of the single input requested in createTask, beyond what the recipe
		/// needs.
		/// </summary>
		private const int OptionalResources = 2;

		private class SaveState
		{
			public int				Id;
			public bool				Ready;
			public EntityTypeRef<Recipe> Recipe;
			public float			Progress;
			public TaskRef			Task;
		}

		private SaveState mSaveState = new SaveState();

		public CraftRecipe() 
		{
		}

		public CraftRecipe(Recipe recipe, int id) 
		{
			mSaveState.Recipe = new EntityTypeRef<Recipe>(recipe);
			mSaveState.Progress = 0;
			mSaveState.Id = id;
		}

		/// <summary>
		/// Only clears Ready. Progress and the task reference are left as they are.
		/// </summary>
		public void destroy()
		{
			mSaveState.Ready = false;
		}

		// returns whether progress completed
		public bool increaseProgress(float step)
		{
			if (!mSaveState.Ready)
			{
				throw new Exception("Trying to increase progress of a non ready task");
			}

			mSaveState.Progress += step;

			if (mSaveState.Progress >= 1.0f)
			{
				mSaveState.Progress = 1.0f;
				return true;
			}

			return false;
		}

		public Recipe getRecipe()
		{
			return mSaveState.Recipe.Value;
		}

		public float getProgress()
		{
			return mSaveState.Progress;
		}

		public Task getTask()
		{
			return mSaveState.Task.Value;
		}

		public bool isReady()
		{
			return mSaveState.Ready;
		}

		public bool isDone()
		{
			return mSaveState.Progress >= 1.0;
		}

		public void setReady()
		{
			mSaveState.Ready = true;
		}

		public void createTask(Structure structure)
		{
			// if the structure is continuous - then plan getting some food
			EntityAmounts freeSpaceRequests = null;

			Recipe recipe = mSaveState.Recipe.Value;

			// Requests extra stock while keeping one resource slot free. Example: 4 empty slots
			// give min(3, 2) = 2 extra units, while 1 empty slot gives 0 and no request.
			if (recipe.countInputs() == 1 && structure.isProductionContinuous(recipe) && !recipe.isLaborRequired())
			{
				int freeSpace = Mathf.Min(structure.countEmptySlots(SlotType.Resource) - 1, OptionalResources);

				if (freeSpace > 0)
				{
					freeSpaceRequests = new EntityAmounts();
					freeSpaceRequests.add(recipe.getInputs().getEntry(0).getResourceType(), freeSpace);
				}
			}

			Task task = TransientSingleton<TaskManager>.CurrentInstance.createTaskCraft(structure, this, freeSpaceRequests);

			mSaveState.Task = new TaskRef(task);

			task.setHighPriority(structure.isHighPriority());
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}
		
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public int getId()
		{
			return mSaveState.Id;
		}

		/// <summary>
		/// Shows the recipe reference's id.
		/// </summary>
		public override string ToString()
		{
			return mSaveState.Recipe.getId();
		}

	}
}
