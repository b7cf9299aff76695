/*
 * Describes a human entity type. On load it reads extra settings into a private State and loads
 * six icons by gender and age. It also loads outfit prefabs per outfit name and numbered head
 * prefabs per super era, age and gender, then makes the "Default" outfit the base model set.
 * Getters index these arrays with enum values cast to int, so those values must fit the array
 * sizes. Rescaled icons created here are destroyed along with the type.
 */
using UnityEngine;
using System;
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan
{
	public class OutfitColorSet
	{
		public OutfitColors Resident = null;
		public OutfitColors Migrant = null;
		public OutfitColors Raider = null;
		public OutfitColors Trader = null;
	}

	public class OutfitColors
	{
		public ColorSetup[] ColorSetups;
	}

	public class ColorSetup
	{
		public Color32 Primary;
		public Color32 Secondary;
	}

	public class HumanType : BeingType
	{
		private Dictionary<string, GameObject[]> mOutfitModels = new Dictionary<string, GameObject[]>();
		/// <summary>
		/// Indexed by super era, age and gender; each cell holds however many numbered head prefabs
		/// were found.
		/// </summary>
		private GameObject[,,][] mHeadModels = new GameObject[2, 3, 2][];
		private Texture2D[,] mIcons = new Texture2D[2, 3];
		/// <summary>
		/// Only rescaled copies are stored here, so destroy frees textures this type made, not the
		/// loaded originals.
		/// </summary>
		private List<Texture2D> mCreatedTextures = new List<Texture2D>();
		private State mState = new State();

		public HumanType() {}

		public override void load(string path)
		{
			base.load(path);

			Deserializer.deserializePath(path, mState);

			string filename = System.IO.Path.GetFileNameWithoutExtension(path);
			string directory = System.IO.Path.GetDirectoryName(path);

			setIcon(Gender.Male, Age.Young, directory + "/icon_" + filename + "_young_male");
			setIcon(Gender.Male, Age.Adult, directory + "/icon_" + filename + "_adult_male");
			setIcon(Gender.Male, Age.Old,   directory + "/icon_" + filename + "_old_male");
			setIcon(Gender.Female, Age.Young, directory + "/icon_" + filename + "_young_female");
			setIcon(Gender.Female, Age.Adult, directory + "/icon_" + filename + "_adult_female");
			setIcon(Gender.Female, Age.Old,   directory + "/icon_" + filename + "_old_female");

			// Outfits must be supplied by the deserialized data; Old models are not loaded
			// separately but copied from Adult in loadModel.
			int outfitCount = mState.Outfits.Length;

			for(int i = 0; i < outfitCount; i++)
			{
				loadModel(directory, filename, Age.Young, Gender.Male, mState.Outfits[i]);
				loadModel(directory, filename, Age.Young, Gender.Female, mState.Outfits[i]);
				loadModel(directory, filename, Age.Adult, Gender.Male, mState.Outfits[i]);
				loadModel(directory, filename, Age.Adult, Gender.Female, mState.Outfits[i]);
			}

			// The bounds 2, 3 and 2 match the head array dimensions and assume enum values 0..1,
			// 0..2 and 0..1.
			for(int e = 0; e < 2; e++)
			{
				for(int a = 0; a < 3; a++)
				{
					for(int g = 0; g < 2; g++)
					{
						loadHeads(directory, (SuperEra)e, (Age)a, (Gender)g);
					}
				}
			}

			// Throws if no outfit named Default was listed, because the dictionary indexer is
			// used.
			mModels = mOutfitModels["Default"];
		}

		public override void destroy()
		{
			base.destroy();

			for(int i = 0; i < mCreatedTextures.Count; i++)
			{
				GameObject.Destroy(mCreatedTextures[i]);
			}
		}

		private void loadModel(string root, string filename, Age age, Gender gender, string suffix)
		{
			string path = root + "/Outfits/" + suffix + "/Prefab" + 
				Util.lowerCaseToCamelCase(getId()) + 
				age.ToString() + gender.ToString() + suffix;

			GameObject prefab = ResourceUtil.tryLoad<GameObject>(path);

			GameObject[] genderList;
			if(!mOutfitModels.TryGetValue(suffix, out genderList))
			{
				genderList = new GameObject[6];
				mOutfitModels.Add(suffix, genderList);
			}

			genderList[getModelIndex(age, gender)] = prefab;

			if(age == Age.Adult)
			{
				// Old ages reuse the adult prefab, so each outfit needs only four prefabs per
				// human type.
				genderList[getModelIndex(Age.Old, gender)] = prefab;
			}
		}

		private void loadHeads(string root, SuperEra superEra, Age age, Gender gender)
		{
			string path = root + "/Heads/" + superEra.ToString() + "/Prefab" + Util.lowerCaseToCamelCase(getId()) + 
				age.ToString() + gender.ToString() + superEra.ToString() + "Head";

			List<GameObject> prefabs = new List<GameObject>();

			for(int i = 1; i < 100; i++)
			{
				string suffix = (i >= 10 ? i + "" : "0" + i);

				GameObject prefab = ResourceUtil.tryLoad<GameObject>(path + suffix);

				if(prefab != null)
				{
					prefabs.Add(prefab);
				}
				else
				{
					// Stops at the first missing number: with 01, 02 and 04 present, only two
					// heads load. Suffixes are zero-padded to two digits, and at most 99 are
					// tried.
					break;
				}
			}

			mHeadModels[(int)superEra, (int)age, (int)gender] = prefabs.ToArray();
		}

		private void setIcon(Gender gender, Age age, string path)
		{
			Texture2D icon = ResourceUtil.load<Texture2D>(path);
			Texture2D rescaled = Util.rescaleIcon(icon);
			mIcons[(int)gender, (int)age] = rescaled;

			if(rescaled != icon)
			{
				mCreatedTextures.Add(rescaled);
			}
		}

		/// <summary>
		/// There are six slots: age value times two plus gender value, so age 2 and gender 1 give
		/// 5, the last slot.
		/// </summary>
		public int getModelIndex(Age age, Gender gender) { return ((int)age) * 2 + (int)gender; }
		public GameObject getModel(Age age, Gender gender, string outfitName)
		{
			GameObject[] genderList;
			if(!mOutfitModels.TryGetValue(outfitName, out genderList))
			{
				// Unknown outfit names throw here instead of returning null.
				throw new Exception("Could not find outfit: " + outfitName);
			}

			return genderList[getModelIndex(age, gender)];
		}

		public GameObject getHead(SuperEra superEra, Age age, Gender gender, int index)
		{
			// index must be below getHeadCount for the same era, age and gender, or the array
			// access throws.
			return mHeadModels[(int)superEra, (int)age, (int)gender][index];
		}

		public int getHeadCount(SuperEra superEra, Age age, Gender gender)
		{
			return mHeadModels[(int)superEra, (int)age, (int)gender].Length;
		}
		
		public override int getLayer() { return GameConstants.HumansLayerIndex; }
		
		public Texture2D getIcon(Gender gender, Age age)
		{
			return mIcons[(int)gender, (int)age];
		}

		public SlotDefinition[] getChildSlots() { return mState.ChildSlots; }
		public SlotDefinition[] getOldSlots() { return mState.OldSlots; }
		public Color32[] getSkinColors() { return mState.SkinColors; }
		public Color32[] getHairColors() { return mState.HairColors; }
		public Color32[] getHairOldColors() { return mState.HairOldColors; }
		public OutfitColorSet getOutfitColorSet(SuperEra superEra)
		{
			// Any super era other than MetalAge gets the Stone Age colors.
			return superEra == SuperEra.MetalAge ? mState.MetalAgeColors : mState.StoneAgeColors;
		}
		
		public override SelectionMode getSelectionMode() { return SelectionMode.Tinted; }

		/// <summary>
		/// Filled by Deserializer.deserializePath in load; the array fields stay null unless the
		/// data supplies them.
		/// </summary>
		private class State
		{
			public SlotDefinition[] ChildSlots = null;
			public SlotDefinition[] OldSlots = null;

			public string[] Outfits = null;

			public Color32[] SkinColors = null;
			public Color32[] HairColors = null;
			public Color32[] HairOldColors = null;

			public OutfitColorSet StoneAgeColors = new OutfitColorSet();
			public OutfitColorSet MetalAgeColors = new OutfitColorSet();
		}
	}
}
