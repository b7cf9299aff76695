/*
 * Loads an animal species from its data file on top of the shared being settings, then answers
 * behaviour and model queries from that loaded state. load must run before any getter, because it
 * fills mModels with up to ten prefabs and deserializes the private State. getModel picks the most
 * specific prefab present, falling back from age and gender to age alone and then to the generic
 * model. Diet, environment and the Domestic flag drive the diet checks, render layer, help
 * grouping, shelter rule and decay timers.
 */
using UnityEngine;
using MeldeMex;
using System.IO;

namespace DawnOfMan
{
	/// <summary>
	/// A specie definition of an animal.
	/// Note that on this class we don't include stuff that is too specific
	/// like configurations for a herd or area.
	/// </summary>
	public class AnimalType : BeingType
	{
		/// <summary>
		/// Species values read from the data file; the field initializers in State are the defaults
		/// for any key the file leaves out.
		/// </summary>
		private State mState = new State();

		public AnimalType() { }

		public override void load(string path)
		{
			// First load general variables from the being.
			base.load(path);

			// The file name feeds the prefab names, and prefabs are looked up next to the data
			// file as root + "/Prefab" + name + suffix.
			string filename = MeldeMex.Util.lowerCaseToCamelCase(Path.GetFileNameWithoutExtension(path));

			string root = Path.GetDirectoryName(path);

			if (!reusesModels())
			{
				// Slot 0 holds the generic model and slots 1 to 3 the per-age models. Slots 4 to 9
				// hold the per-age-and-gender models in Young, Adult, Old order, with male before
				// female. getModel depends on this exact layout.
				mModels = new GameObject[10];
				mModels[0] = loadModel(root, filename, "", Age.Count, Gender.Count);
				mModels[1] = loadModel(root, filename, "Young", Age.Young, Gender.Count);
				mModels[2] = loadModel(root, filename, "Adult", Age.Adult, Gender.Count);
				mModels[3] = loadModel(root, filename, "Old", Age.Old, Gender.Count);
				mModels[4] = loadModel(root, filename, "YoungMale", Age.Young, Gender.Male);
				mModels[5] = loadModel(root, filename, "YoungFemale", Age.Young, Gender.Female);
				mModels[6] = loadModel(root, filename, "AdultMale", Age.Adult, Gender.Male);
				mModels[7] = loadModel(root, filename, "AdultFemale", Age.Adult, Gender.Female);
				mModels[8] = loadModel(root, filename, "OldMale", Age.Old, Gender.Male);
				mModels[9] = loadModel(root, filename, "OldFemale", Age.Old, Gender.Female);
			}

			// Runs after base.load, which has already read the shared being values from the same
			// path.
			MeldeMex.Deserializer.deserializePath(path, mState);

			// Runs after deserialization, so every non-domestic species ends with ColdProtection
			// 5, whatever its file says.
			if (!hasAnyFlag(EntityFlags.Domestic))
			{
				mState.ColdProtection = 5;
			}
		}

		private GameObject loadModel(string root, string filename, string suffix, Age age, Gender gender)
		{
			string path = root + "/Prefab" + filename + suffix;
			return MeldeMex.ResourceUtil.tryLoad<GameObject>(path);
		}

		public override int getLayer()
		{
			// Air species go on the flying-animal layer, and every other environment uses the
			// ordinary animal layer.
			return (mState.EnvironmentType != EnvironmentType.Air)? GameConstants.AnimalsLayerIndex : GameConstants.FlyingAnimalsLayerIndex;
		}

		public bool canEatPlants()
		{
			// Omnivores count both as plant eaters here and as predators in isPredator.
			return (mState.DietType == DietType.Herbivore || mState.DietType == DietType.Omnivore);
		}

		public bool isPredator()
		{
			return (mState.DietType == DietType.Carnivore || mState.DietType == DietType.Omnivore);
		}

		public DietType getDietType()
		{
			return mState.DietType;
		}

		public override EnvironmentType getEnvironmentType()
		{
			return mState.EnvironmentType;
		}

		public float getHuntRadius()
		{
			return mState.HuntRadius;
		}

		public float getReducedRatio()
		{
			return mState.ReducedRatio;
		}

		public float getAttackDamage()
		{
			return mState.AttackDamage;
		}

		public int getColdProtection()
		{
			return mState.ColdProtection;
		}

		public GameObject getModel(Age age, Gender gender)
		{
			// With Young, Adult, Old as 0, 1, 2 and Male, Female as 0, 1, this lands in slots 4 to
			// 9. For example, an adult female gives 4 + 2 + 1 = 7, the AdultFemale slot.
			int modelIndex = 4 + (int)age*2 + (int)gender;

			GameObject model = mModels[modelIndex];
			if (model != null)
			{
				return model;
			}

			// If the gendered prefab is missing, this falls back to the age-only slot (1 to 3),
			// and after that to the generic slot 0.
			GameObject defaultAgeModel = mModels[1 + (int)age];
			if (defaultAgeModel != null)
			{
				return defaultAgeModel;
			}

			return mModels[0];
		}

		public TechType getDomesticationTech()
		{
			return mState.DomesticationTech.Value;
		}

		public AnimalType getDomesticatedVariant()
		{
			return mState.DomesticatedVariant.Value;
		}

		public AnimalDefinition[] getGroups()
		{
			return mState.Groups;
		}

		public AnimalDefinition[] getLoners()
		{
			return mState.Loners;
		}

		public override string getHelpGroup()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				return "domestic";
			}
			return "wild";
		}

		public EntityAmounts getRecurrentProduction()
		{
			return mState.RecurrentProduction;
		}

		public override float getNutritionDecayTime()
		{
			// Herbivores get hungry sooner. With a NutritionDecayFactor of 2, a herbivore lasts
			// 3000 and any other diet 3600.
			if (mState.DietType == DietType.Herbivore)
			{
				return 1500f*mState.NutritionDecayFactor;
			}

			return 1800f*mState.NutritionDecayFactor;
		}

		public override float getHydrationDecayTime()
		{
			if (mState.DietType == DietType.Herbivore)
			{
				return 1500f;
			}

			return 1500f;
		}

		public bool requiresShelter()
		{
			// Only domestic animals need shelter, and commensal ones are exempt even when they are
			// domestic.
			return hasAnyFlag(EntityFlags.Domestic) && !hasAnyFlag(EntityFlags.Commensal);
		}

		public override Texture2D getHelpGroupIcon()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				return GlobalResources.getIcon(Icon.DomesticAnimals);
			}

			return GlobalResources.getIcon(Icon.Animals);
		}

		public override bool isAlignedToFloor()
		{
			return true;
		}

		private class State
		{
			public EnvironmentType EnvironmentType = EnvironmentType.Land;
			public DietType DietType = DietType.Herbivore;
			public int ColdProtection = 0;
			public float HuntRadius = 100;
			public float ReducedRatio = 0.5f;
			public float AttackDamage = 20f;
			public EntityTypeRef<TechType> DomesticationTech;
			public EntityTypeRef<AnimalType> DomesticatedVariant;
			public AnimalDefinition[] Groups = null;
			public AnimalDefinition[] Loners = null;
			public float NutritionDecayFactor = 1f;
			public EntityAmounts RecurrentProduction = null;
		}
	}
}
