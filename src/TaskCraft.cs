/*
 * Represents a crafting order for one recipe at a structure, storing the structure, a recipe
 * reference and optional materials in a nested save state. The state's fields are set by
 * initState, and update drops the task when the recipe or structure is gone or the structure is
 * not operational. A human is sent to craft only when the recipe needs labor and is ready;
 * otherwise the task is about delivering materials. Assignment is also limited by the structure's
 * space, and the priority group depends on whether outputs are food and whether every output type
 * already exists.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskCraft : Task
	{
		private TaskCraft.CraftSaveState mCraftSaveState = new TaskCraft.CraftSaveState();

		public TaskCraft()
		{
			mTaskSaveState.DerivedState = mCraftSaveState;
		}

		/// <summary>
		/// Positions the task at the structure and fills the save state that the other methods
		/// read.
		/// </summary>
		public void initState(int id, Structure structure, CraftRecipe craftRecipe, EntityAmounts optionalMaterials)
		{
			initState(id, structure.getPosition());
			mCraftSaveState.Structure = new EntityRef<Structure>(structure);
			mCraftSaveState.CraftRecipe = new CraftRecipeRef(structure, craftRecipe);
			mCraftSaveState.OptionalMaterials = optionalMaterials;
		}

		override public bool update(float realTime, float gameTime)
		{
			if (getCraftRecipe() == null)
			{
				return false;
			}
			Structure structure = mCraftSaveState.Structure.Value;
			if (structure == null)
			{
				return false;
			}
			if (!structure.isOperational())
			{
				return false;
			}
			return base.update(realTime, gameTime);
		}

		public override void destroy()
		{
			base.destroy();
		}

		override public void init()
		{
			base.init();
		}

		public override BeingState createState()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			// Labor recipes get a crafting state only once ready; all other cases put the human in
			// an idle state.
			if (craftRecipe.getRecipe().isLaborRequired() && craftRecipe.isReady())
			{
				return BeingStateCrafting.create(mCraftSaveState.Structure.Value, getCraftRecipe());
			}
			return BeingStateIdle.create();
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getIcon(Icon.Tools);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Tools);
		}

		public override bool isTargetting(TaskTarget taskTarget)
		{
			return taskTarget.getEntity() == mCraftSaveState.Structure.Value;
		}

		public override string getTargetDescription()
		{
			// Describes the task by its first output entry, so the recipe must have at least one
			// output.
			return getCraftRecipe().getRecipe().getOutputs().getEntry(0).getResourceType().getName();
		}

		public override Texture2D getTargetIcon()
		{
			return getCraftRecipe().getRecipe().getOutputs().getEntry(0).getResourceType().getIcon();
		}

		public override EntityAmounts getRequiredMaterials()
		{
			Structure structure = mCraftSaveState.Structure.Value;
			if (structure != null)
			{
				return structure.getPendingCraftingMaterials(getCraftRecipe());
			}
			return null;
		}

		public override EntityAmounts getOptionalMaterials()
		{
			return mCraftSaveState.OptionalMaterials;
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mCraftSaveState.Structure.Value;
		}

		/// <summary>
		/// When the structure no longer holds the recipe id, the task is done. Labor recipes finish
		/// when crafting completes, and the others as soon as the recipe is ready.
		/// </summary>
		public override bool isDone()
		{
			if (mCraftSaveState.Structure.Value.hasCraftRecipe(mCraftSaveState.CraftRecipe.getId()))
			{
				CraftRecipe craftRecipe = getCraftRecipe();
				if (craftRecipe.getRecipe().isLaborRequired())
				{
					return craftRecipe.isDone();
				}
				return craftRecipe.isReady();
			}
			return true;
		}

		public override bool canBeAssigned()
		{
			if (!base.canBeAssigned())
			{
				return false;
			}
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe == null)
			{
				return false;
			}
			// A ready labor recipe can always be assigned, since only labor is still needed.
			if (craftRecipe.getRecipe().isLaborRequired() && craftRecipe.isReady())
			{
				return true;
			}
			Structure structure = mCraftSaveState.Structure.Value;
			if (structure == null)
			{
				return false;
			}
			Recipe recipe = craftRecipe.getRecipe();
			int freeSpace = structure.calculatePredictedFreeSpace();
			int reqSpace = recipe.calculateRequiredSpace();
			int available = structure.countReadyRecipeItems(recipe);
			// Predicted free space plus ready items must cover the recipe's required space: 2
			// free, 1 ready and 4 required gives 3 < 4, so the task cannot be assigned.
			return freeSpace + available >= reqSpace;
		}

		public CraftRecipe getCraftRecipe()
		{
			return mCraftSaveState.CraftRecipe.Value;
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Craft;
		}

		public override string ToString()
		{
			return "Task Craft: " + mCraftSaveState.CraftRecipe.Value.getRecipe().getName();
		}

		public override TaskIndicator getTaskIndicator()
		{
			return TaskIndicator.None;
		}

		class CraftSaveState
		{
			public EntityRef<Structure> Structure;
			public CraftRecipeRef CraftRecipe;
			public EntityAmounts OptionalMaterials;
		}

		/// <summary>
		/// Only recipes that need no labor can be done as a child task.
		/// </summary>
		public override bool isChildDoable()
		{
			return !mCraftSaveState.CraftRecipe.Value.getRecipe().isLaborRequired();
		}

		/// <summary>
		/// A food recipe ranks as HighPriority while any output type has a count of zero, otherwise
		/// as ProcessFood. A non-food recipe with a missing output ranks as CraftPriority.
		/// Everything else, including a null recipe, falls back to Craft.
		/// </summary>
		public override TaskPriorityGroup getPriorityGroup()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				bool containsOutputFood = false;
				bool allOutputsExist = true;
				EntityAmounts outputs = craftRecipe.getRecipe().getOutputs();
				if (outputs.hasAnyWithFlags(EntityFlags.Food))
				{
					containsOutputFood = true;
				}
				int outputLength = outputs.getEntryCount();
				for (int i = 0; i < outputLength; i++)
				{
					if (TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(outputs.getEntry(i).getResourceType()) == 0)
					{
						allOutputsExist = false;
					}
				}
				if (containsOutputFood)
				{
					if (allOutputsExist)
						return TaskPriorityGroup.ProcessFood;
					return TaskPriorityGroup.HighPriority;
				}
				else
				{
					if (!allOutputsExist)
					{
						return TaskPriorityGroup.CraftPriority;
					}
				}
			}
			return TaskPriorityGroup.Craft;
		}

		public override bool canFinalize(Human human)
		{
			if (!base.canFinalize(human))
			{
				return false;
			}
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				// Finalizing needs a recipe that is ready and not yet done.
				return craftRecipe.isReady() && !craftRecipe.isDone();
			}
			return false;
		}

		/// <summary>
		/// A resource is only prioritised for recipes with exactly one input type; otherwise null
		/// is returned.
		/// </summary>
		public override ResourceType getPriorityResource()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				Recipe recipe = craftRecipe.getRecipe();
				if (recipe.getInputs().getEntryCount() == 1)
				{
					return recipe.getInputs().getEntry(0).getResourceType();
				}
			}
			return null;
		}
	}
}
