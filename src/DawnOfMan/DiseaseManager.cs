/*
 * Periodically sets off random disease for the player. Each event either gives a condition to
 * individuals of one domestic animal type or marks one crop tree prototype as diseased for a fixed
 * time. tick counts down a timer drawn from period ± variance and triggers only when no crop
 * disease is active. While a crop disease is active, tick also runs down its remaining time and
 * clears it at expiry. All timing and chance values live in one State object that is serialized
 * and deserialized whole.
 */
using System;
using     System.Collections.Generic;
using     UnityEngine;
using     MeldeMex;

namespace DawnOfMan
{
	public class DiseaseManager : TransientSingleton<DiseaseManager>, SelfSerializable
	{
		private State mState = new State();

		//--------------------------------------------------------------------------------

		public DiseaseManager()
		{
		}

		//--------------------------------------------------------------------------------
		// SelfSerializable implementation.
		//--------------------------------------------------------------------------------

		public void	initState()
		{
			// The first draw uses the current period and variance; with the defaults of 7200 ±
			// 2400 it lands between 4800 and 9600.
			mState.NextDiseaseTime = generateRandomDiseaseTime();
		}

		//--------------------------------------------------------------------------------

		public void	init()
		{
		}

		//--------------------------------------------------------------------------------

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		//--------------------------------------------------------------------------------

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}

		//--------------------------------------------------------------------------------

		public void	tick(float timeStep)
		{
			// A period of zero or less freezes everything, including the countdown of an active
			// crop disease.
			if (mState.DiseasePeriod > 0.0f)
			{
				mState.NextDiseaseTime -= timeStep;
				// While a crop is diseased the timer keeps falling below zero but nothing fires.
				// On the tick after the crop clears, the overdue timer triggers at once.
				if (mState.DiseasedCrop == -1)
				{
					if (mState.NextDiseaseTime < 0.0f)
					{
						triggerDisease();
						// Redrawn only after firing, so parameter changes apply from the next
						// event on.
						mState.NextDiseaseTime = generateRandomDiseaseTime();
					}
				}

				if (mState.DiseasedCrop != -1)
				{
					mState.DiseasedCropTime -=	timeStep;
					if (mState.DiseasedCropTime < 0.0f)
					{
						// -1 is the value for no diseased crop, which getDiseasedCropIndex returns
						// to callers.
						mState.DiseasedCrop = -1;
					}
				}
			}
		}

		//--------------------------------------------------------------------------------

		private void	triggerDisease()
		{
			// Trigger animal or crop disease?

			if (Singleton<RandomGenerator>.Instance.randomBool())
			{
				triggerAnimalDisease();
			}
			else
			{
				triggerCropDisease();
			}
		}

		//--------------------------------------------------------------------------------

		private void	triggerAnimalDisease()
		{
			List<AnimalType> animalTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic); 
			// Chooses one domestic animal type by random index from every type tagged Domestic.
			AnimalType animalType = animalTypes[Singleton<RandomGenerator>.Instance.range(0, animalTypes.Count)];

			triggerAnimalDisease(animalType);
		}

		//--------------------------------------------------------------------------------

		public void	triggerAnimalDisease(AnimalType animalType)
		{
			// Trigger disease on a specific animal.
			List<Entity> entities =	TransientSingleton<EntityManager>.CurrentInstance.getTeamEntities(Team.Player).getTypeEntities(animalType);
			RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;

			if (entities != null)
			{
				for (int i = 0 ; i < entities.Count ; i++)
				{
					// Each player entity of the type is infected independently; at the default
					// chance of 0.5, about half of them are.
					if (randomGenerator.randomBool(mState.IndividualDiseaseChance))
					{
						// The cast assumes every entity of an AnimalType is an Animal.
						Animal animal = (Animal)entities[i];

						animal.setCondition(Condition.Disease);
					}
				}
			}
		}

		//--------------------------------------------------------------------------------

		private void	triggerCropDisease()
		{
			// Select a crop which currently is being harvested and which can be cultivating (ie. we can plant crops from). 

			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			List<int>	 cultivableHarvestableTreeIndices = new List<int>();

			int numPrototypes = terrainManager.getTreePrototypeCount();
			for (int i = 0 ; i < numPrototypes ; i++)
			{
				TreePrototypeParameters treePrototypeParameters = terrainManager.getTreePrototype(i);

				// Only prototypes that are harvested and can be cultivated are candidates.
				if (treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting &&
					treePrototypeParameters.CultivationParameters.CanBeCultivated)
				{
					cultivableHarvestableTreeIndices.Add(i);
				}
			}

			triggerCropDisease(cultivableHarvestableTreeIndices[Singleton<RandomGenerator>.Instance.range(0, cultivableHarvestableTreeIndices.Count)]);
		}

		//--------------------------------------------------------------------------------

		public void	triggerCropDisease(int treeIndex)
		{
			// Trigger disease on a specific crop.
			mState.DiseasedCrop = treeIndex;
			// The crop stays diseased for 4800 seconds of tick time, replacing any earlier
			// diseased crop and duration.
			mState.DiseasedCropTime = 4800.0f;
		}

		//--------------------------------------------------------------------------------

		private float generateRandomDiseaseTime()
		{
			return Singleton<RandomGenerator>.Instance.range(mState.DiseasePeriod - mState.DiseaseVariance, mState.DiseasePeriod + mState.DiseaseVariance);
		}

		//--------------------------------------------------------------------------------

		public int	getDiseasedCropIndex()
		{
			return mState.DiseasedCrop;
		}

		//--------------------------------------------------------------------------------

		public void setDiseaseParameters(float period, float variance, float individualDiseaseChance)
		{
			// The new values take effect at the next draw; the current NextDiseaseTime is kept.
			mState.DiseasePeriod			= period;
			mState.DiseaseVariance			= variance;
			mState.IndividualDiseaseChance	= individualDiseaseChance;
		}

		//--------------------------------------------------------------------------------

		public float getIndividualDiseaseChance()
		{
			return mState.IndividualDiseaseChance;
		}

		//--------------------------------------------------------------------------------

		private class State
		{
			public float NextDiseaseTime;
			public float DiseasedCropTime			= 0.0f;
			/// <summary>
			/// -1 means no diseased crop.
			/// </summary>
			public int	 DiseasedCrop				= -1;
			public float DiseasePeriod				= 7200.0f;
			public float DiseaseVariance			= 2400.0f;	// Variance is +- of period.
			public float IndividualDiseaseChance	= 0.5f;
		}

		//--------------------------------------------------------------------------------
	}

	//--------------------------------------------------------------------------------
}
