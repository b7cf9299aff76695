/*
 * Keeps one structure's crafting queue and moves each queued recipe through its life: queued, made
 * ready once the structure holds its inputs (which are then locked), worked by a task or by
 * elapsed time, and finished by destroying the locked inputs and generating the outputs. Per-index
 * flags mark structure recipes and produced transports for continuous production, and
 * updateContinousProduction uses them to queue work automatically within resource limits. init
 * must run before any method that touches the structure. Inventory changes only set a dirty flag,
 * and update later rebuilds the prop models on the structure's resource anchors. Only SaveState is
 * serialized.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class CraftQueue : SelfSerializable
	{
		/// <summary>
		/// Everything that is saved for the queue. The two flag arrays are positional: index i
		/// refers to entry i of the structure type's getRecipes() or getProducedTransports() list.
		/// Either array stays null when the constructor gets null or the parameterless constructor
		/// is used before deserializing.
		/// </summary>
		private class SaveState
		{
			public bool[]		 	ContinousRecipes;
			public bool[]		 	ContinuousProducedTransports;
			public System.Collections.Generic.List<CraftRecipe> CraftRecipes = new System.Collections.Generic.List<CraftRecipe>();
			/// <summary>
			/// Starts at 1 and only grows, so queued entries keep unique ids that findCraftRecipe
			/// and hasCraftRecipe can look up.
			/// </summary>
			public int				NextCraftRecipeId = 1;
		}

		private Structure mStructure;
		private SaveState mState = new SaveState();
		/// <summary>
		/// Dirty flag set by every method that locks, unlocks, consumes or produces resources.
		/// update clears it after one rebuild, so many changes in a single frame cost only one
		/// props refresh.
		/// </summary>
		bool mUpdateCraftProps = false;

		public CraftQueue() 
		{
		}

		/// <summary>
		/// The flag arrays take the lengths of the given arrays, all false. The indexed loops in
		/// updateContinousProduction assume these lengths match the structure type's lists.
		/// </summary>
		public CraftQueue(EntityTypeRef<Recipe>[] recipes, EntityTypeRef<TransportType>[] producedTransports) 
		{
			if (recipes != null)
			{
				mState.ContinousRecipes = new bool[recipes.Length];
			}

			if (producedTransports != null)
			{
				mState.ContinuousProducedTransports = new bool[producedTransports.Length];
			}
		}

		/// <summary>
		/// Attaches the owning structure, which is not part of the saved state, and builds the
		/// props at once to match the current inventory.
		/// </summary>
		public void init(Structure structure)
		{
			mStructure = structure;
			updateCraftProps();
		}


		public void update(float timeStep)
		{
			if (mUpdateCraftProps)
			{
				updateCraftProps();
				mUpdateCraftProps = false;
			}
		}

		/// <summary>
		/// Queues at most one new entry per flagged recipe in each call and stops once the queue is
		/// full. A recipe must have its requirements met, fit the predicted free space, be under
		/// its limit, have no non-ready copy already queued, and have at least one input available
		/// on the map. Free space, production and hunger are computed once at the start of the
		/// call. Transports are handled afterwards without the queue-size check, and at most one is
		/// produced per flagged type.
		/// </summary>
		public void updateContinousProduction()
		{
			EntityManager entityMgr = TransientSingleton<EntityManager>.CurrentInstance;

			if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting<TaskRecycle>(mStructure))
			{
				// don't produce continuous recipes while being recycled
				return;
			}

			if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting<TaskUpgrade>(mStructure))
			{
				// don't produce continuous recipes while being upgraded
				return;
			}

			if (mState.CraftRecipes.Count >= GameplayConstants.MaxQueuedCraftingItems)
			{
				// skip if there's recipes waiting (can't start new ones while this happen)
				return;
			}
			
			if (mState.CraftRecipes.Count < GameplayConstants.MaxQueuedCraftingItems)
			{
				if (mState.ContinousRecipes != null)
				{
					int    predictedFreeSpace = calculatePredictedFreeSpace();
					EntityAmounts predictedProduction = calculatePredictedProduction();
					int    hungryPeople = calculateHungryPeople();

					for (int i = 0; i < mState.ContinousRecipes.Length; i++)
					{
						if (mState.ContinousRecipes[i])
						{
							Recipe recipe = mStructure.getStructureType().getRecipes()[i].Value;

							if (entityMgr.areRequirementsMet(recipe))
							{
								if (predictedFreeSpace >= recipe.calculateRequiredSpace())
								{
									if (isBelowLimits(recipe, predictedProduction, hungryPeople))
									{
										if (!anyCraftRecipe(recipe))
										{
											if (isRecipeDoable(recipe))
											{
												craft(recipe);

												TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mStructure);

												if (mState.CraftRecipes.Count >= GameplayConstants.MaxQueuedCraftingItems)
												{
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				}
				
				if (mState.ContinuousProducedTransports != null)
				{
					for (int i = 0; i < mState.ContinuousProducedTransports.Length; i++)
					{
						if (mState.ContinuousProducedTransports[i])
						{
							TransportType transportType = mStructure.getStructureType().getProducedTransports()[i].Value;

							if (entityMgr.areRequirementsMet(transportType))
							{
								// Produces a transport only when this structure has no unbuilt one
								// of that type already pending.
								if (!TransientSingleton<EntityManager>.CurrentInstance.anyUnbuilt(transportType, mStructure))
								{
									// don't get too ahead of the limits (prioritize other structures)
									if (TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(transportType) > 0)
									{
										mStructure.produceTransport(transportType);

										TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mStructure);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Treats the first output entry as the recipe's product. Headroom is the limit remainder
		/// minus what queued recipes are already predicted to yield, plus one per critically hungry
		/// person for cookable or edible output. Example: a remainder of 10, 4 predicted and 3
		/// hungry gives 10 - 4 + 3 = 9, so the recipe may be queued.
		/// </summary>
		private bool isBelowLimits(Recipe recipe, EntityAmounts predictedProduction, int hungryPeople)
		{
			if (recipe.hasAnyFlag(EntityFlags.IgnoreLimits))
			{
				return true;
			}

			ResourceType resourceType = recipe.getOutputs().getEntry(0).getResourceType();
			int amountToLimit = TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(resourceType);

			amountToLimit -= predictedProduction.getAmount(resourceType);

			if (resourceType.hasAnyFlag(EntityFlags.Cookable | EntityFlags.Edible))
			{
				amountToLimit += hungryPeople;
			}

			return amountToLimit > 0;
		}

		/// <summary>
		/// Net effect of every queued entry, ready or not, across all regular player structures.
		/// Outputs are added first and inputs subtracted afterwards. Example: one queued recipe
		/// turning 2 wood into 1 plank yields +1 plank and -2 wood.
		/// </summary>
		public static EntityAmounts calculatePredictedProduction()
		{
			EntityAmounts output = new EntityAmounts();
			var structures = TransientSingleton<EntityManager>.CurrentInstance.getTeamEntities(Team.Player).getRegularStructures();

			if (structures != null)
			{
				// calculate production

				for (int i = 0; i < structures.Count; i++)
				{
					Structure structure = (Structure)structures[i];
					var recipeCount = structure.getCraftRecipeCount();

					for (int j = 0; j < recipeCount; j++)
					{
						output.add(structure.getCraftRecipe(j).getRecipe().getOutputs());
					}
				}

				// subtract recipe inputs

				for (int i = 0; i < structures.Count; i++)
				{
					Structure structure = (Structure)structures[i];
					var recipeCount = structure.getCraftRecipeCount();

					for (int j = 0; j < recipeCount; j++)
					{
						output.remove(structure.getCraftRecipe(j).getRecipe().getInputs());
					}
				}
			}

			return output;
		}

		/// <summary>
		/// Counts player humans whose nutrition is critical. isBelowLimits uses this count to raise
		/// food limits.
		/// </summary>
		public static int calculateHungryPeople()
		{
			var humans = TransientSingleton<EntityManager>.CurrentInstance.getTeamEntities(Team.Player).getHumans();
			var humanCount = humans.Count;
			var hungryPeople = 0;

			for (int i = 0; i < humanCount; i++)
			{
				if (humans[i].getNutrition().isCritical())
				{
					hungryPeople++;
				}
			}

			return hungryPeople;
		}

		/// <summary>
		/// Returns true as soon as any single input type has free resources somewhere. It does not
		/// check amounts or the remaining inputs, and a recipe with no inputs yields false.
		/// </summary>
		private bool isRecipeDoable(Recipe recipe)
		{
			EntityAmounts inputs = recipe.getInputs();
			EntityManager entityMgr = TransientSingleton<EntityManager>.CurrentInstance;

			// check if enough resources are available on the map or in the storage
			int count = inputs.getEntryCount();

			for (int i = 0; i < count; i++)
			{
				EntityAmount input = inputs.getEntry(i);

				if (entityMgr.anyFreeResources(input.getResourceType()))
				{
					// enough
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The list's length does not change here, because tryReadyTask only flips flags and locks
		/// items. This keeps the cached count valid.
		/// </summary>
		public void updateReadyRecipes()
		{
			int recipeCount = mState.CraftRecipes.Count;

			for (int i = 0; i < recipeCount; i++)
			{
				tryReadyTask(mState.CraftRecipes[i]);
			}
		}

		/// <summary>
		/// Counts only unlocked items, so inputs already reserved by other ready entries are not
		/// counted twice. A recipe with no inputs is always ready.
		/// </summary>
		public bool areRecipeMaterialsReady(Recipe recipe)
		{
			EntityAmounts inputs = recipe.getInputs();

			for (int j = 0; j < inputs.getEntryCount(); j++)
			{
				EntityAmount input = inputs.getEntry(j);

				if (mStructure.getContainedAmountWithLockedState(input.getResourceType(), false) < input.getAmount())
				{
					// not enough materials for this recipe
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Matches by reference and ignores entries that are already ready. A recipe whose inputs
		/// are all gathered therefore does not block a new copy from being queued.
		/// </summary>
		public bool anyCraftRecipe(Recipe recipe)
		{
			int recipeCount = mState.CraftRecipes.Count;
			
			for (int i = 0; i < recipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];
				
				if (craftRecipe.getRecipe() == recipe)
				{
					if (!craftRecipe.isReady())
					{
						return true;
					}
				}
			}
			
			return false;
		}

		// calculate how much free space is going to be with the already queued up crafting recipes
		public int calculatePredictedFreeSpace()
		{
			// Can go negative. Example: 5 empty slots and one ready entry turning 3 inputs into 1
			// output gives 5 - |1 - 3| = 3.
			int freeResourceSlots = mStructure.countEmptySlots(SlotType.Resource);
			int recipeCount = mState.CraftRecipes.Count;

			for (int i = 0; i < recipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];
				Task task = craftRecipe.getTask();

				if (craftRecipe.isReady() || (task != null && task.getPerformerCount() > 0))
				{
					// products + inputs
					int requiredExtraSpace = Mathf.Abs(craftRecipe.getRecipe().getOutputs().calculateTotalCount() - craftRecipe.getRecipe().getInputs().calculateTotalCount());

					freeResourceSlots -= requiredExtraSpace;
				}
			}

			return freeResourceSlots;
		}

		/// <summary>
		/// Collects the entries first, because cancelCrafting removes entries from the list and
		/// would shift the indices of a loop running over it.
		/// </summary>
		public void cancelPendingCrafting()
		{
			System.Collections.Generic.List<CraftRecipe> recipesToCancel = new System.Collections.Generic.List<CraftRecipe>();

			int recipeCount = mState.CraftRecipes.Count;

			for (int i = 0; i < recipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];

				if (!craftRecipe.isReady())
				{
					recipesToCancel.Add(craftRecipe);
				}
			}

			int recipesToCancelCount = recipesToCancel.Count;

			for (int i = 0; i < recipesToCancelCount; i++)
			{
				cancelCrafting(recipesToCancel[i]);
			}
		}

		/// <summary>
		/// Always removes the head, because cancelCrafting ends in onCraftingDone, which removes
		/// that entry. The loop therefore shrinks the list until it is empty.
		/// </summary>
		public void cancelAllCrafting()
		{
			while (mState.CraftRecipes.Count > 0)
			{
				cancelCrafting(mState.CraftRecipes[0]);
			}
		}

		/// <summary>
		/// Ready entries hold locked inputs, so these are released first. unlockRecipeResources
		/// throws if fewer locked items are found than the recipe needs.
		/// </summary>
		public void cancelCrafting(CraftRecipe craftRecipe)
		{
			if (craftRecipe.isReady())
			{
				unlockRecipeResources(craftRecipe.getRecipe());
			}

			Task task = craftRecipe.getTask();

			if (task != null)
			{
				TransientSingleton<TaskManager>.CurrentInstance.cancelTask(task);
			}

			onCraftingDone(craftRecipe);
		}

		/// <summary>
		/// The order matters: the materials check runs against unlocked stock, then the entry is
		/// marked ready and exactly those items are locked. Lock failures cannot happen here
		/// because the check has just passed. Fireplace structures light their fire the moment a
		/// recipe becomes workable.
		/// </summary>
		private void tryReadyTask(CraftRecipe craftRecipe)
		{
			if (!craftRecipe.isReady())
			{
				if (areRecipeMaterialsReady(craftRecipe.getRecipe()))
				{
					craftRecipe.setReady();
					
					lockRecipeResources(craftRecipe.getRecipe());

					if (mStructure.hasAnyFlag(EntityFlags.Fireplace))
					{
						mStructure.startFire();
					}
				}
			}
		}

		/// <summary>
		/// destroy clears the entry's Ready flag, so any reference still held elsewhere no longer
		/// reads as ready.
		/// </summary>
		private void onCraftingDone(CraftRecipe craftRecipe)
		{
			if (mState.CraftRecipes.Contains(craftRecipe))
			{
				mState.CraftRecipes.Remove(craftRecipe);
			}

			craftRecipe.destroy();
		}

		/// <summary>
		/// Locks one unlocked item per unit of input and throws when the structure holds too few.
		/// This is why areRecipeMaterialsReady must pass first.
		/// </summary>
		private void lockRecipeResources(Recipe recipe)
		{
			EntityAmounts inputs = recipe.getInputs();

			for (int i = 0; i < inputs.getEntryCount(); i++)
			{
				int amount = inputs.getEntry(i).getAmount();
				ResourceType resourceType = inputs.getEntry(i).getResourceType();

				for (int j = 0; j < amount; j++)
				{
					Resource resource = mStructure.findItemWithLockedState(resourceType, false);

					if (resource == null)
					{
						throw new System.Exception("Could not find resource to lock: " + resourceType + ", for recipe: " + recipe);
					}

					resource.setLocked(true);
				}
			}

			mUpdateCraftProps = true;
		}

		private void unlockRecipeResources(Recipe recipe)
		{
			EntityAmounts inputs = recipe.getInputs();

			for (int i = 0; i < inputs.getEntryCount(); i++)
			{
				int amount = inputs.getEntry(i).getAmount();
				ResourceType resourceType = inputs.getEntry(i).getResourceType();
				
				for (int j = 0; j < amount; j++)
				{
					Resource resource = mStructure.findItemWithLockedState(resourceType, true);

					if (resource == null)
					{
						throw new System.Exception("Could not find resource to unlock: " + resourceType + ", for recipe: " + recipe);
					}

					resource.setLocked(false);
				}
			}

			mUpdateCraftProps = true;
		}

		/// <summary>
		/// Destroys locked items, which are the ones tryReadyTask reserved, so unlocked stock
		/// belonging to other entries is left untouched.
		/// </summary>
		private void consumeRecipeResources(Recipe recipe)
		{
			EntityAmounts inputs = recipe.getInputs();

			for (int i = 0; i < inputs.getEntryCount(); i++)
			{
				int amount = inputs.getEntry(i).getAmount();
				ResourceType resourceType = inputs.getEntry(i).getResourceType();

				for (int j = 0; j < amount; j++)
				{
					// the last amounts are locked
					Resource resource = mStructure.findItemWithLockedState(resourceType, true);

					if (resource == null)
					{
						throw new System.Exception("Could not find resource to consume: " + resourceType.getName() + " in structure: " + mStructure.getName());
					}

					TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);
				}
			}

			mUpdateCraftProps = true;
		}

		/// <summary>
		/// Outputs appear at the working human, or at the structure for laborless crafting, where
		/// the performer is null.
		/// </summary>
		private void produceRecipeResources(Recipe recipe, Human performer)
		{
			EntityManager entityMgr = TransientSingleton<EntityManager>.CurrentInstance;
			EntityAmounts outputs = recipe.getOutputs();
			PhysicalEntity source = performer != null ? performer : mStructure;

			entityMgr.generateEntities(outputs, source, GenerationFlags.None);

			mUpdateCraftProps = true;
		}

		public void requestUpdateCraftProps()
		{
			mUpdateCraftProps = true;
		}

		/** 
		 * Finds a laborless recipe available for crafting and increases its progress 
		 * @return whether crafting is done
		 */ 
		public bool updateLaborlessCraftingProgress(float timeStep)
		{
			if (mState.CraftRecipes.Count > 0)
			{
				int craftRecipesCount = mState.CraftRecipes.Count;

				for (int i = 0; i < craftRecipesCount; i++)
				{
					CraftRecipe craftRecipe = mState.CraftRecipes[i];
					Recipe recipe = craftRecipe.getRecipe();

					if (!recipe.isLaborRequired())
					{
						if (craftRecipe.isReady())
						{
							if (increaseRecipeCraftingProgress(craftRecipe, timeStep, null))
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/**
		* @param performer - performer can be null
		* @return whether crafting's done
		*/ 
		public bool increaseRecipeCraftingProgress(CraftRecipe craftRecipe, float timeStep, Human performer)
		{
			Recipe recipe = craftRecipe.getRecipe();

			if (craftRecipe.isReady())
			{
				float speedFactor = performer == null ? 1.0f : performer.getEfficiencyRatio();

				if (craftRecipe.increaseProgress(speedFactor * timeStep / recipe.getCraftingTime()))
				{
					consumeRecipeResources(recipe);
					produceRecipeResources(recipe, performer);
					onCraftingDone(craftRecipe);
					TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mStructure);

					return true;
				}
			}
			
			return false;
		}

		/** Queues a recipe for crafting */
		public void craft(Recipe recipe)
		{
			// Uses the post-increment, so the first entry ever queued gets id 1. New entries go to
			// the back of the queue.
			CraftRecipe craftRecipe = new CraftRecipe(recipe, mState.NextCraftRecipeId++);
			mState.CraftRecipes.Add(craftRecipe);
		}

		/// <summary>
		/// Once a ready labor entry lacks a task, tasks for non-ready labor entries are cancelled
		/// so workers move to entries that can be crafted now. A maxCrafters value of int.MaxValue
		/// means no cap. At most one task is created per call: a ready entry is tried first, then a
		/// gathering one.
		/// </summary>
		public void updateTasks()
		{
			if (anyPendingReadyRecipes())
			{
				cancelNonReadyTasks();
			}

			int maxCrafters = mStructure.getStructureType().getMaxCrafters();

			if (maxCrafters < int.MaxValue && countTasks() >= maxCrafters)
			{
				// in classic mode we don't queue up more tasks than the maximum work capacity of this structure
			}
			else
			{
				if (!createTasks(true))
				{
					createTasks(false);
				}
			}
		}

		private bool anyPendingReadyRecipes()
		{
			int recipeCount = mState.CraftRecipes.Count;

			for (int i = 0; i < recipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];
				Recipe recipe = craftRecipe.getRecipe();

				if (recipe.isLaborRequired() && craftRecipe.isReady() && craftRecipe.getTask() == null)
				{
					return true;
				}
			}

			return false;
		}

		private void cancelNonReadyTasks()
		{
			int recipeCount = mState.CraftRecipes.Count;

			for (int i = 0; i < recipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];
				Recipe recipe = craftRecipe.getRecipe();

				if (recipe.isLaborRequired() && !craftRecipe.isReady())
				{
					Task task = craftRecipe.getTask();

					if (task != null)
					{
						TransientSingleton<TaskManager>.CurrentInstance.cancelTask(task);
					}
				}
			}
		}

		/// <summary>
		/// Creates crafting recipe tasks for this structure according to readyRecipest 
		///	</summary>
		///	<returns> whether there were any recipes to be crafted </returns>
		private bool createTasks(bool readyRecipes)
		{
			// Tracks recipes already seen in a non-ready entry. Later non-ready copies of the same
			// recipe are then skipped, so only one gathering task exists per recipe.
			System.Collections.Generic.List<Recipe> assigned = new System.Collections.Generic.List<Recipe>();
			int craftRecipeCount = mState.CraftRecipes.Count;

			int predictedFreeSpace = calculatePredictedFreeSpace();

			for (int i = 0; i < craftRecipeCount; i++)
			{
				CraftRecipe craftRecipe = mState.CraftRecipes[i];

				if (readyRecipes == craftRecipe.isReady())
				{
					Recipe recipe = craftRecipe.getRecipe();

					if (!assigned.Contains(recipe)) // skip if this recipe is already assigned to some builders
					{
						if (craftRecipe.getTask() == null) // create task only if none was created yet
						{
							bool enoughFreeSpaceForMakingNonReadyRecipes = false;

							// Non-ready entries get a gathering task only if their inputs fit the
							// predicted free space and at least one input exists somewhere.
							if (!craftRecipe.isReady() && // for crafting recipes
							    predictedFreeSpace >= recipe.calculateRequiredSpace() &&
							    isRecipeDoable(recipe))
							{
								enoughFreeSpaceForMakingNonReadyRecipes = true;
							}

							// Ready entries need a task only when labor is required. Laborless
							// ones progress through updateLaborlessCraftingProgress instead.
							if ((craftRecipe.isReady() && craftRecipe.getRecipe().isLaborRequired()) || // for actually crafting stuff
							    enoughFreeSpaceForMakingNonReadyRecipes)
							{
								craftRecipe.createTask(mStructure);
								return true; // created a new task
							}
						}	
					} 

					if (!craftRecipe.isReady())
					{
						assigned.Add(recipe);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// First picks a model for each resource entity stored in the slots, at most one per
		/// anchor, then reconciles each anchor's first child with its pick. Models are compared by
		/// name, so a prop is rebuilt only when it changes.
		/// </summary>
		private void updateCraftProps()
		{
			GameObject[] resourceAnchors = mStructure.getResourceAnchors();

			if (resourceAnchors != null)
			{
				int resourceAnchorCount = resourceAnchors.Length;
				GameObject[] craftModels = new GameObject[resourceAnchorCount];
				int craftModelCount = 0;

				int slotCount = mStructure.getSlotCount();

				for (int i = 0; i < slotCount && craftModelCount < resourceAnchorCount; i++)
				{
					Slot slot = mStructure.getSlot(i);

					// This loop is not capped by the anchor count. Extra calls to addCraftModel
					// simply find no empty position and place nothing.
					for (int j = 0; j < slot.getAmount(); j++)
					{
						ResourceType resourceType = slot.getEntity(j).getPhysicalEntityType() as ResourceType;

						if (resourceType != null)
						{
							addCraftModel(craftModels, resourceType);
							craftModelCount++;
						}
					}
				}

				for (int i = 0; i < resourceAnchorCount; i++)
				{
					GameObject resourceAnchor = resourceAnchors[i];

					if (resourceAnchor == null)
					{
						throw new System.Exception("Invalid resource anchor in structure: " + mStructure);
					}

					Transform anchor = resourceAnchor.transform;
					GameObject existing = anchor.childCount > 0 ? anchor.GetChild(0).gameObject : null;
					GameObject needed = craftModels[i];
					bool needReplaced = needed != null && (existing == null || needed.name != existing.name);

					// destroy without consideration for effects
					if (existing != null)
					{
						if (needed == null || needed.name != existing.name)
						{
							Object.Destroy(existing);
						}
					}

					//create
					if (needReplaced)
					{
						GameObject model = Object.Instantiate(needed);
						Util.setLayerRecursive(model, GameConstants.StructurePropsLayerIndex);
						// Instantiate gives the copy a different name, so it is reset here to keep
						// the name comparison above working on the next rebuild.
						model.name = needed.name;
						model.transform.SetParent(anchor, false);
					}
				}
			}
		}

		/// <summary>
		/// The preferred position comes from the last recipe in the list that uses or makes the
		/// type, scaled onto the anchors. Example: 3 anchors, 6 recipes and a match at index 4 give
		/// 3 * 4 / 6 = 2. Free positions are then probed circularly from there. If every position
		/// is taken, nothing is placed.
		/// </summary>
		private void addCraftModel(GameObject[] models, ResourceType resourceType)
		{
			EntityTypeRef<Recipe>[] recipes = mStructure.getStructureType().getRecipes();
			int recipesCount = recipes.Length;
			int preferredModelIndex = 0;

			for (int i = 0; i < recipesCount; i++)
			{
				Recipe recipe = recipes[i].Value;
				
				if (recipe.getInputs().getAmount(resourceType) > 0 || recipe.getOutputs().getAmount(resourceType) > 0)
				{
					// divide the recipe list into parts and map each part onto a structure prop in the order they're defined
					preferredModelIndex = models.Length * i / recipesCount;
				}
			}

			// check the array starting at the preferred position
			int modelsCount = models.Length;

			for (int i = 0; i < modelsCount; i++)
			{
				int index = (preferredModelIndex + i) % modelsCount;

				if (models[index] == null)
				{
					models[index] = resourceType.getModelCrafting();
					break;
				}
			}
		}

		/// <summary>
		/// Counts entries that currently hold a task. updateTasks compares this count with the
		/// structure's crafter cap.
		/// </summary>
		private int countTasks()
		{
			int recipeCount = mState.CraftRecipes.Count;
			int count = 0;

			for (int i = 0; i < recipeCount; i++)
			{
				if (mState.CraftRecipes[i].getTask() != null)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Linear search by id that returns null when the id is not queued.
		/// </summary>
		public CraftRecipe findCraftRecipe(int id)
		{
			int recipeCount = mState.CraftRecipes.Count;
			
			for (int i = 0; i < recipeCount; i++)
			{
				if (mState.CraftRecipes[i].getId() == id)
				{
					return mState.CraftRecipes[i];
				}
			}
			
			return null;
		}

		/// <summary>
		/// Matches by position in the structure type's recipe list and returns false if the recipe
		/// is not found there.
		/// </summary>
		public bool isRecipeContinous(Recipe recipe)
		{
			EntityTypeRef<Recipe>[] structureRecipes = mStructure.getStructureType().getRecipes();

			for (int i = 0; i < mState.ContinousRecipes.Length; i++)
			{
				if (recipe == structureRecipes[i].Value)
				{
					return mState.ContinousRecipes[i];
				}
			}

			return false;
		}

		public bool isProducedTransportContinuous(TransportType transportType)
		{
			EntityTypeRef<TransportType>[] producedTransports = mStructure.getStructureType().getProducedTransports();
			
			for (int i = 0; i < mState.ContinuousProducedTransports.Length; i++)
			{
				if (transportType == producedTransports[i].Value)
				{
					return mState.ContinuousProducedTransports[i];
				}
			}
			
			return false;
		}

		public bool hasCraftRecipe(int id)
		{
			int recipeCount = mState.CraftRecipes.Count;
			
			for (int i = 0; i < recipeCount; i++)
			{
				if (mState.CraftRecipes[i].getId() == id)
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// i indexes the structure type's getRecipes() list. updateContinousProduction reads the
		/// flag on its next call.
		/// </summary>
		public void setRecipeContinuous(int i, bool active)
		{
			mState.ContinousRecipes[i] = active;
		}

		public void setProducedTransportContinuous(int i, bool active)
		{
			mState.ContinuousProducedTransports[i] = active;
		}

		public int getCraftRecipeCount()
		{
			return mState.CraftRecipes.Count;
		}

		public CraftRecipe getCraftRecipe(int i)
		{
			return mState.CraftRecipes[i];
		}

		/// <summary>
		/// An index beyond the flag array reads as false.
		/// </summary>
		public bool isRecipeContinous(int i)
		{
			if (i < mState.ContinousRecipes.Length)
			{
				return mState.ContinousRecipes[i];
			}
			
			return false;
		}

		public bool isProducedTransportContinuous(int i)
		{
			if (mState.ContinuousProducedTransports != null && i < mState.ContinuousProducedTransports.Length)
			{
				return mState.ContinuousProducedTransports[i];
			}
			
			return false;
		}

		/// <summary>
		/// Only mState is written. The structure reference and the dirty flag are not saved, so
		/// init is needed after loading.
		/// </summary>
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}
		
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		/// <summary>
		/// Takes the first ready entry, releases its locked inputs and drops it from the queue,
		/// without destroy or task cancellation. It then returns an unlocked item of the first
		/// input type. The result is null when nothing is ready or no such item is found.
		/// </summary>
		public Resource extractEmergencyFood()
		{
			int count = getCraftRecipeCount();

			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					CraftRecipe recipe = getCraftRecipe(i);

					if (recipe.isReady())
					{
						unlockRecipeResources(recipe.getRecipe());
						mState.CraftRecipes.Remove(recipe);

						return mStructure.findItemWithLockedState(recipe.getRecipe().getInputs().getEntry(0).getResourceType(), false);
					}
				}
			}
			
			return null;
		}

		public bool anyReadyRecipes()
		{
			int count = getCraftRecipeCount();
			
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					CraftRecipe recipe = getCraftRecipe(i);
					
					if (recipe.isReady())
					{
						return true;
					}
				}
			}
			
			return false;
		}
	}
}
