/*
 * Has a human perform a labor-requiring crafting recipe at a structure. initState stores the
 * structure and a recipe reference, throwing if the recipe is not ready. First init registers the
 * human as a crafter, and destroy unregisters it if the structure still exists. Each tick passes
 * the elapsed time to the structure's recipe progress; the human goes idle when that call returns
 * true, or when the structure, its operation or the recipe's readiness is lost.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateCrafting : BeingState
	{
		private CraftingSaveState mCraftingSaveState = new CraftingSaveState();
		
		public BeingStateCrafting() { mSaveState.DerivedState = mCraftingSaveState; }

		public static BeingStateCrafting create(Structure structure, CraftRecipe craftRecipe)
		{
			BeingStateCrafting beingState = new BeingStateCrafting();
			beingState.initState(structure, craftRecipe);
			return beingState;
		}
		
		public void initState(Structure structure, CraftRecipe craftRecipe)
		{
			mCraftingSaveState.Structure = new EntityRef<Structure>(structure);
			mCraftingSaveState.CraftRecipe = new CraftRecipeRef(structure, craftRecipe);
			
			if (!craftRecipe.isReady())
				throw new Exception("Trying to start crafting recipe that is not ready: " + craftRecipe.getRecipe().getName() + " at " + structure);
		}

		public override void onFirstInit()
		{
			mCraftingSaveState.Structure.Value.addCrafter();
		}

		/// <summary>
		/// Pairs with addCrafter in onFirstInit; when the structure is already gone there is
		/// nothing to remove from.
		/// </summary>
		public override void destroy()
		{
			Structure structure = mCraftingSaveState.Structure.Value;
			if (structure != null)
				structure.removeCrafter();
		}

		public override void onInit()
		{
			Human human = (Human)mBeing;
			StructureType structureType = mCraftingSaveState.Structure.Value.getStructureType();
			human.playAnimation(structureType.getCraftingAnimation(), WrapMode.Loop);
			human.setActiveProp(structureType.getCraftingProp());
			
			// When the structure offers no anchor, the human stays where it stands.
			GameObject humanAnchor = mCraftingSaveState.Structure.Value.nextHumanAnchor();
			if (humanAnchor != null)
				mBeing.setTransform(humanAnchor.transform.position, humanAnchor.transform.forward);
		}

		public override void tick(float timeStep)
		{
			if (canPerform())
			{
				Human human = (Human)mBeing;
				CraftRecipe craftRecipe = mCraftingSaveState.CraftRecipe.Value;
				Structure structure = mCraftingSaveState.Structure.Value;

				if (structure.increaseRecipeCraftingProgress(craftRecipe, timeStep, human))
					mBeing.setIdle(AnimationType.Count, 0.0f);
			}
			else
			{
				mBeing.setIdle(AnimationType.Count, 0.0f);
			}
		}

		private bool canPerform()
		{
			Structure structure = mCraftingSaveState.Structure.Value;
			if (structure == null)
				return false;
			if (!structure.isOperational())
				return false;
			
			CraftRecipe craftRecipe = mCraftingSaveState.CraftRecipe.Value;
			if (craftRecipe == null)
				return false;
			// A recipe without labor is an error here and throws, unlike the other failed checks,
			// which just return false.
			if (!craftRecipe.getRecipe().isLaborRequired())
				throw new Exception("Trying to craft recipe that doesn't require labor: " + craftRecipe.getRecipe().getName());
			if (!craftRecipe.isReady())
				return false;
			return true;
		}

		public override string getTargetDescription()
		{
			// Names the target by the resource type of the recipe's first output entry.
			return mCraftingSaveState.CraftRecipe.Value.getRecipe().getOutputs().getEntry(0).getResourceType().getName();
		}

		private class CraftingSaveState
		{
			public EntityRef<Structure> Structure;
			public CraftRecipeRef CraftRecipe;
		}
	}
}
