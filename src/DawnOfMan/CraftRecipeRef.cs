/*
 * Refers to a craft recipe by the structure that holds it plus the recipe's integer id, so it can
 * be written as text and resolved again after loading. The recipe is cached and looked up lazily
 * through the structure's findCraftRecipe. The text form is "structureId:recipeId", or "none" when
 * no structure resolves.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct CraftRecipeRef : StringSerializable
	{
		EntityRef<Structure> mStructure;
		int mId;
		CraftRecipe mCraftRecipe;

		public CraftRecipeRef(Structure structure, CraftRecipe craftRecipe)
		{
			mStructure = new EntityRef<Structure>(structure);
			mId = craftRecipe.getId();
			mCraftRecipe = craftRecipe;
		}

		public CraftRecipe Value
		{
			get
			{
				// A failed lookup sets the id to 0, so later reads return null without searching
				// again.
				if (mCraftRecipe == null && mId > 0)
				{
					mCraftRecipe = mStructure.Value.findCraftRecipe(mId);
					if (mCraftRecipe == null)
						mId = 0;
				}

			    return mCraftRecipe;
			}
		}

		public string toString()
		{
			if (mStructure.Value != null)
				return mStructure.Value.getId() + ":" + mId;
			else
				return "none";
		}

		public void fromString(string str)
		{
			if (str != "none")
			{
				string[] parts = str.Split(':');
				int id;
				if (!Int32.TryParse(parts[0], out id))
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize craft recipe (structure part)");

				if (!Int32.TryParse(parts[1], out mId))
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize craft recipe (recipe part)");

				// For "12:3" the structure reference gets id 12 and the recipe id 3; the recipe
				// itself is found on the next Value read.
				mStructure = new EntityRef<Structure>(id);
				mCraftRecipe = null;
			}
			else
			{
				mStructure = new EntityRef<Structure>(null);
				mCraftRecipe = null;
				mId = 0;
			}
		}

		public int getId()
		{
			return mId;
		}

	}
}
