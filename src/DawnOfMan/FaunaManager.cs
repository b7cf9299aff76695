/*
 * Keeps wild animal counts for each configured type near targets scaled by the current era, turns
 * wild animals into commensal variants near the settlement, and spawns herds of tameable animals.
 * init() must run before tick(), because tick reaches spawnCommensalAnimals, which reads the list
 * that init builds. Each tick calls keepAnimalPopulation for every stored population, then runs
 * the commensal timer, then checks one animal type for tameable spawning in round-robin order.
 * Every spawn goes through spawnAnimals, which builds leader-and-follower groups and loners from
 * the type's definitions and places them on valid navigation nodes. Only SaveState is serialized;
 * the commensal list and the round-robin index are rebuilt or restarted after loading.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class FaunaManager : TransientSingleton<FaunaManager>, SelfSerializable
	{
		/// <summary>
		/// Everything in this class is what serialize and deserialize write and read; the timer
		/// starts at the base interval, so the first commensal conversion comes after 600 units of
		/// timeStep.
		/// </summary>
		class SaveState
		{
			public List<AnimalPopulation> AnimanPopulations = new List<AnimalPopulation>();
			public float CommensalAnimalTimer = CommensalSpawnBaseTime;
			public bool TameableAnimalSpawn = false;
		}
		
		private SaveState mSaveState = new SaveState();
		/// <summary>
		/// Base (wild) types whose domesticated variant carries the Commensal flag; filled only by
		/// init.
		/// </summary>
		private List<AnimalType> mCommensalDomesticableAnimals;
		/// <summary>
		/// Index into the AnimalType list from EntityTypeManager; tick moves it forward one step
		/// and wraps it.
		/// </summary>
		private int mCurrentAnimalType = 0;
		/// <summary>
		/// Margin added to or subtracted from the scaled population targets in
		/// keepAnimalPopulation.
		/// </summary>
		private const int Tolerance = 3;

		const float CommensalSpawnBaseTime = 600.0f;
		const float CommensalSpawnExtraTime = 300.0f;

		public FaunaManager() 
		{
		}

		/// <summary>
		/// Lists the base animal type, not the commensal variant, because spawnCommensalAnimals
		/// later finds wild animals of the base type and morphs them into the variant.
		/// </summary>
		public void init()
		{
			// Cache list of animals that have a commensal variant available
			List<EntityType> animalTypes = EntityTypeManager.CurrentInstance.getTypeEntities<AnimalType>();

			mCommensalDomesticableAnimals = new List<AnimalType>();
			for (int i = 0; i < animalTypes.Count; ++i)
			{
				AnimalType baseAnimal = (AnimalType)animalTypes[i];
				AnimalType commensalAnimal = baseAnimal.getDomesticatedVariant();
				if (commensalAnimal != null && commensalAnimal.hasAnyFlag(EntityFlags.Commensal))
				{
					mCommensalDomesticableAnimals.Add(baseAnimal);
				}
			}
		}

		public override void destroy()
		{
			base.destroy();
		}

		public void tick(float timeStep)
		{
			int animanPopulation = mSaveState.AnimanPopulations.Count;
			for (int i = 0; i < animanPopulation; ++i)
			{
				AnimalPopulation animalPopulation = mSaveState.AnimanPopulations[i];
				keepAnimalPopulation(animalPopulation);
			}

			spawnCommensalAnimals(timeStep);

			// Checks only one animal type per tick to spread the cost; the index still advances
			// when the type has no population or an era factor of zero.
			if (mSaveState.TameableAnimalSpawn)
			{
				if (!TerrainManager.CurrentInstance.getSeasonDefinition().ReducedFauna) {
					List<EntityType> animalTypes = EntityTypeManager.CurrentInstance.getTypeEntities<AnimalType>();
					AnimalType animalType = (AnimalType)animalTypes[mCurrentAnimalType];
					AnimalPopulation animalPopulation = findAnimalPopulation(animalType);
					if (animalPopulation != null && animalPopulation.getEraFactor(KnowledgeManager.CurrentInstance.getEra()) > 0)
					{
						spawnTameableAnimals(animalType);
					}
					// With 4 animal types the index runs 0, 1, 2, 3, 0; while the season has
					// ReducedFauna it does not advance.
					mCurrentAnimalType = (mCurrentAnimalType + 1) % animalTypes.Count;
				}
			}
		}

		/// <summary>
		/// Fills every population to its target once, for example at the start of a game, without
		/// running the commensal or tameable logic.
		/// </summary>
		public void initialPopulationSpawn()
		{
			int animanPopulation = mSaveState.AnimanPopulations.Count;
			for (int i = 0; i < animanPopulation; ++i)
			{
				AnimalPopulation animalPopulation = mSaveState.AnimanPopulations[i];
				keepAnimalPopulation(animalPopulation);
			}
		}

		/// <summary>
		/// Only neutral (wild) animals are counted. In a ReducedFauna season the population is
		/// trimmed toward Min, and otherwise it is topped up toward Max.
		/// </summary>
		void keepAnimalPopulation(AnimalPopulation animalPopulation)
		{
			EntityManager entityManager = EntityManager.CurrentInstance;
			TerrainManager terrainManager = TerrainManager.CurrentInstance;

			AnimalType animalType = animalPopulation.AnimalType.Value;
			int aliveCount = entityManager.getAliveBeingCount(Team.Neutral, animalType);
			float eraFactor = animalPopulation.getEraFactor(KnowledgeManager.CurrentInstance.getEra());

			if (terrainManager.getSeasonDefinition().ReducedFauna)
			{
				// Example: Min 10 and era factor 0.5 give round(5 + 3) = 8 allowed.
				int maxAnimalAllowed = Mathf.RoundToInt(animalPopulation.Min * eraFactor + Tolerance);
				if (maxAnimalAllowed < 0)
				{
					throw new Exception("Max allowed animals is negative: " + animalType);
				}
				// Restocks only a type that has died out completely. With the numbers above,
				// minAnimals = round(5 - 3) = 2, so 2 are spawned. aliveCount is not updated after
				// spawning, and the loop below is skipped because 0 is never above the limit.
				if (aliveCount == 0 && maxAnimalAllowed > Tolerance)
				{
					// Add extra members for the pack
					int minAnimals = Mathf.RoundToInt(animalPopulation.Min * eraFactor - Tolerance);
					if (aliveCount < minAnimals)
					{
						spawnAnimals(animalPopulation.AnimalType.Value, minAnimals - aliveCount);
					}
				}
				// Each pass removes one removable animal together with its followers, so the count
				// can fall below the limit. The loop stops early when nothing can be removed.
				while (aliveCount > maxAnimalAllowed)
				{
					int removedCount = removeAnimals(animalType);
					aliveCount -= removedCount;
					if (removedCount == 0)
					{
						break;
					}
					// The extinction message is shown only when the era factor is zero and the
					// last animal has just been removed.
					if (maxAnimalAllowed == 0 && aliveCount == 0 && eraFactor == 0)
					{
						MessageLog.CurrentInstance.add(StringList.get("message_animal_extinct", animalType.getName()), animalType.getIcon());
					}
				}
			}
			else
			{
				// Example: Max 20 and era factor 1 give round(20 - 3) = 17; with 10 alive, 7 are
				// spawned. When the result is zero or less, nothing is spawned.
				int maxAnimalAllowed = Mathf.RoundToInt(animalPopulation.Max * eraFactor - Tolerance);
				if (aliveCount < maxAnimalAllowed)
				{
					spawnAnimals(animalPopulation.AnimalType.Value, maxAnimalAllowed - aliveCount);
				}
			}
		}

		AnimalPopulation findAnimalPopulation(AnimalType animalType)
		{
			for (int i = 0; i < mSaveState.AnimanPopulations.Count; ++i)
			{
				if (mSaveState.AnimanPopulations[i].AnimalType.Value == animalType)
				{
					return mSaveState.AnimanPopulations[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns how many animals were destroyed: the removable animal plus its followers that
		/// are not already pending destruction. It returns 0 when EntityManager finds no removable
		/// animal.
		/// </summary>
		int removeAnimals(AnimalType animalType)
		{
			List<Animal> animalsToRemove = new List<Animal>();
			Animal removableAnimal = EntityManager.CurrentInstance.findRemovableAnimal(animalType);
			if (removableAnimal != null)
			{
				EntityManager entityManager = EntityManager.CurrentInstance;

				animalsToRemove.Add(removableAnimal);
				int followerCount = removableAnimal.getFollowerCount();
				for (int j = 0; j < followerCount; ++j)
				{
					Animal follower = removableAnimal.getFollower(j);
					if (follower != null)
					{
						if (! entityManager.isPendingDestruction(follower) )
						{
							animalsToRemove.Add(follower);
						}
					}
				}
				for (int j = 0; j < animalsToRemove.Count; ++j)
				{
					entityManager.destroyPhysicalEntity(animalsToRemove[j]);
				}
			}
			return animalsToRemove.Count;
		}

		/// <summary>
		/// The next interval grows with the number of existing commensal animals. With 2 alive it
		/// is 600 + 2 × 300 = 1200.
		/// </summary>
		void spawnCommensalAnimals(float timeStep)
		{
			mSaveState.CommensalAnimalTimer -= timeStep;
			if (mSaveState.CommensalAnimalTimer < 0)
			{
				EntityManager entityManager = EntityManager.CurrentInstance;
				mSaveState.CommensalAnimalTimer = CommensalSpawnBaseTime + entityManager.countEntitiesWithFlags<Animal>(EntityFlags.Commensal) * CommensalSpawnExtraTime;
				for (int i = 0; i < mCommensalDomesticableAnimals.Count; ++i)
				{
					spawnCommensalAnimals(mCommensalDomesticableAnimals[i]);
				}
			}
		}

		void spawnCommensalAnimals(AnimalType animalType)
		{
			AnimalType commensalAnimal = animalType.getDomesticatedVariant();
			if (commensalAnimal != null && commensalAnimal.hasAnyFlag(EntityFlags.Commensal))
			{
				EntityManager entityManager = EntityManager.CurrentInstance;
				TechType domesticationTech = animalType.getDomesticationTech();
				// A type with no domestication tech is always eligible; otherwise at least one
				// entity of that tech type must exist.
				if (domesticationTech == null || (entityManager.anyOfEntityType(domesticationTech)))
				{
					int needIndices = entityManager.getResidentCount();
					int currentIndices = entityManager.getEntityCount(commensalAnimal);

					// only allow sqrt( residents) to have a commensal animal of this type
					int maxIndices = Math.Max(Mathf.RoundToInt(Mathf.Sqrt(needIndices)), 1);

				
					// The limit is round(sqrt(residents)) with a floor of 1. For example, 10
					// residents give round(3.16) = 3, and 0 residents still allow 1. When the
					// limit is reached, no animal is morphed.
					if (currentIndices < maxIndices)
					{
						Structure structure = entityManager.getFirstEntity<Structure>();
						if (structure != null)
						{
							Animal animal = entityManager.findNearestActive<Animal>(structure.getPosition(), animalType);
							if (animal != null)
							{
								Animal commensalAnimalEntity = (Animal)entityManager.morphBeing(animal, commensalAnimal);
                                KnowledgeManager.CurrentInstance.onNewResidentAnimal(commensalAnimalEntity);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies only to types whose domestication tech is unlocked and whose domesticated
		/// variant is not commensal, because commensal variants come from spawnCommensalAnimals
		/// instead.
		/// </summary>
		void spawnTameableAnimals(AnimalType animalType)
		{
			TechType domesticationTech = animalType.getDomesticationTech();
			if (domesticationTech != null && EntityManager.CurrentInstance.isTechUnlocked(domesticationTech))
			{
				AnimalType commensalAnimal = animalType.getDomesticatedVariant();
				if (! commensalAnimal.hasAnyFlag(EntityFlags.Commensal))
				{
					Vector3 center = SettlementManager.CurrentInstance.getSettlementPositon();
					Animal animal = EntityManager.CurrentInstance.findNearestActive<Animal>(center, animalType);
					// Spawns new animals only when none of this type is active within 200 units of
					// the settlement centre.
					if (animal == null || (Vector3.Distance(animal.getPosition(), center) > 200))
					{
						// All 5 animals share one preset position on a circle of radius 100 around
						// the centre, adjusted by validatePosition.
						spawnAnimals(animalType, 5, generatePerimeterPosition(center, 100.0f));
					}
				}
			}
		}

		/// <summary>
		/// Keeps one population per type: an existing entry is replaced in place, and a new type is
		/// appended.
		/// </summary>
		public void setAnimalPopulation(AnimalType animalType, int min, int max, float[] eraFactors)
		{
			int animanPopulation = mSaveState.AnimanPopulations.Count;
			for (int i = 0; i < animanPopulation; ++i)
			{
				if (mSaveState.AnimanPopulations[i].AnimalType.Value == animalType)
				{
                    mSaveState.AnimanPopulations[i] = new AnimalPopulation(animalType, min, max, eraFactors);
                    return;
				}
			}
			mSaveState.AnimanPopulations.Add(new AnimalPopulation(animalType, min, max, eraFactors));
		}

		/// <summary>
		/// Picks one of the four borders at random and a point along it, 256 units in from the
		/// edges. The x size of the terrain is used for both axes.
		/// </summary>
		private Vector3 getSpawnLocation()
		{
			EntityManager entityManager = EntityManager.CurrentInstance;
			RandomGenerator randomGenerator = RandomGenerator.Instance;

			int side = randomGenerator.range(0, 4);
			float min = 256.0f;
			float max = TerrainManager.CurrentInstance.getTerrainSize().x - 256.0f;
			switch (side)
			{
				case 0:
				{
					return new Vector3(min, 0, randomGenerator.range(min, max));
				}
				case 1:
				{
					return new Vector3(max, 0, randomGenerator.range(min, max));
				}
				case 2:
				{
					return new Vector3(randomGenerator.range(min, max), 0, min);
				}
				default:
				{
					return new Vector3(randomGenerator.range(min, max), 0, max);
				}
			}
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		/// <summary>
		/// Alternates between one full group and one round of loners until at least amount animals
		/// exist, so the total can go above amount. A type with neither kind of definition only
		/// logs a warning.
		/// </summary>
		public void spawnAnimals(AnimalType animalType, int amount, Vector3? presetPosition = null)
		{
			int amountSpawned = 0;

			AnimalDefinition[] groups = animalType.getGroups();
			AnimalDefinition[] loners = animalType.getLoners();
			if (groups != null || loners != null) {
				while (amountSpawned < amount) {
					if (groups != null) {
						amountSpawned += spawnGroupedAnimals(animalType, groups, presetPosition);
					}
					if (amountSpawned >= amount) {
						break;
					}
					if (loners != null) {
						amountSpawned += spawnLoneAnimals(animalType, loners, presetPosition);
					}
				}
			}
			else {
				Debug.LogWarning("Animal: " + animalType.getName() + ", doesn't have group or loner definitions");
			}
		}

		public int spawnLoneAnimals(AnimalType animalType, AnimalDefinition[] definitions, Vector3? presetPosition)
		{
			int amount = 0;
			for (int i = 0; i < definitions.Length; ++i) {
				amount += spawnAnimals(animalType, definitions[i], null, presetPosition);
			}

			return amount;
		}

		/// <summary>
		/// The first definition must be a single leader. Every later definition spawns followers
		/// that are linked to that leader and placed near it, and the preset position applies only
		/// to the leader.
		/// </summary>
		public int spawnGroupedAnimals(AnimalType animalType, AnimalDefinition[] definitions, Vector3? presetPosition)
		{
			int amount = 1;

			AnimalDefinition first = definitions[0];
			if (first.Amount != 1) {
				throw new Exception("Group of " + animalType.getName() + " has to start with a single lead animal");
			}
			Animal leader = spawnAnimal(animalType, first.Age, first.Gender, null, presetPosition);

			for (int i = 1; i < definitions.Length; ++i) {
				amount += spawnAnimals(animalType, definitions[i], leader, null);
			}
			return amount;
		}

		public int spawnAnimals(AnimalType animalType, AnimalDefinition animalDefinition, Animal leader, Vector3? presetPosition)
		{
			// An Amount of zero or less means the count is drawn with RandomGenerator.range(Min,
			// Max + 1); a positive Amount is used as given.
			int amount = animalDefinition.Amount <= 0 ? RandomGenerator.Instance.range(animalDefinition.Min, animalDefinition.Max + 1) : animalDefinition.Amount;

			for (int i = 0; i < amount; ++i) {
				spawnAnimal(animalType, animalDefinition.Age, animalDefinition.Gender, leader, presetPosition);
			}

			return amount;
		}

		/// <summary>
		/// Position is chosen in order of priority: the preset position, then a point near the
		/// leader, then a random valid point on the map.
		/// </summary>
		public Animal spawnAnimal(AnimalType animalType, Age age, Gender gender, Animal leader, Vector3? presetPosition = null)
		{
			RandomGenerator randomGenerator = RandomGenerator.Instance;

			Vector3 position;
			if (presetPosition != null)
			{
				position = (Vector3)presetPosition;
			}
			else if(leader != null)
			{
				position = generateNearbyPosition(leader);
			} 
			else
			{
				position = generateRandomPosition();
			}

			// Age.Count and Gender.Count serve as "pick at random" values and are replaced by a
			// random age value from 0 to 2 and a random gender value from 0 to 1.
			if (age == Age.Count) {
				age = (Age) randomGenerator.range(0, 3);
			}

			if (gender == Gender.Count) {
				gender = (Gender) randomGenerator.range(0, 2);
			}

			EntityParameters entityParameters = new EntityParameters(position, Quaternion.Euler(0, randomGenerator.range(0.0f, 360.0f), 0), age, gender);
			Animal animal = EntityManager.CurrentInstance.createEntityOnFloor<Animal>(animalType, entityParameters);
			animal.setRandomYearsOld();


			if (leader != null) {
				leader.link(animal);
			}

			// Animals that live in the air are lifted 25 units above the floor position where they
			// were created.
			if (animal.getEnvironmentType() == EnvironmentType.Air)
			{
				animal.setPosition(animal.getPosition() + Constants.Vector3Up * 25);
			}


			return animal;
		}

		public Vector3 generateNearbyPosition(Animal leader)
		{
			RandomGenerator randomGenerator = RandomGenerator.Instance;

			float minAnimalDistance = leader.getMaxHalfSize() * 2;
			// The offset is between 2× and 6× the leader's half size; a half size of 1 gives 2 to
			// 6 units in a random flat direction.
			Vector3 position = leader.getPosition() + randomGenerator.randomFlatDirection() * randomGenerator.range(minAnimalDistance, minAnimalDistance * 3);
			return GameUtil.floorPosition(position);
		}

		public Vector3 generatePerimeterPosition(Vector3 position, float radius)
		{
			return validatePosition(position + RandomGenerator.Instance.randomFlatDirection() * radius);
		}

		public Vector3 generateRandomPosition()
		{
			TerrainManager terrainManager = TerrainManager.CurrentInstance;
			Vector3 terrainSize = terrainManager.getTerrainSize();
			RandomGenerator randomGenerator = RandomGenerator.Instance;

			// Stays 384 units from every edge; on a terrain 2048 wide, x and z each fall between
			// 384 and 1664.
			float distanceFromBorder = 384;
			float maxValue = terrainSize.x - distanceFromBorder;
			Vector3 position = new Vector3(randomGenerator.range(distanceFromBorder, maxValue), 0, randomGenerator.range(distanceFromBorder, maxValue));
			return validatePosition(position);
		}

	   /// <summary>
	   /// Moves the point to the nearest node that passes isValidNode, adds a small flat jitter and
	   /// puts it on the floor. It throws when no such node is found.
	   /// </summary>
	   public Vector3 validatePosition(Vector3 position)
		{
			RandomGenerator randomGenerator = RandomGenerator.Instance;

			NavigationNode node = EntityManager.CurrentInstance.findNearestNode(position, new NodePredicate(isValidNode));
			if (node == null) {
				throw new Exception("Could not find valid node near: " + position);
			}
			position = node.getPosition() + randomGenerator.rangeFlatVector(1);
			return GameUtil.floorPosition(position);
		}

		private bool isValidNode(NavigationNode node, System.Object parameter)
		{
			if (node.isActive() == false)
			{
				return false;
			}

			if (node.hasAnyFlag(NodeFlags.Water))
			{
				return false;
			}

			if (node.hasAnyFlag(NodeFlags.ShallowWater))
			{
				return false;
			}

			// Nodes more than 10 units above the water height are rejected.
			if (node.getPosition().y > TerrainManager.CurrentInstance.getWaterHeight() + 10)
			{
				return false;
			}

			Structure structure = EntityManager.CurrentInstance.findNearestRegularStructure(node.getPosition());
			if (structure != null)
			{
				// Compares squared distances, so 40 × 40 = 1600 stands for 40 units from the
				// nearest regular structure.
				if ((structure.getPosition() - node.getPosition()).sqrMagnitude < 40*40)
				{
					return false;
				}
			}

			return true;
		}

		public AnimalPopulation getAnimalPopulation(AnimalType animalType)
		{
			for (int i = 0; i < mSaveState.AnimanPopulations.Count; ++i)
			{
				if (mSaveState.AnimanPopulations[i].AnimalType.Value == animalType)
				{
					return mSaveState.AnimanPopulations[i];
				}
			}
			return null;
		}

		public void setTameableAnimalSpawn(bool value)
		{
			mSaveState.TameableAnimalSpawn = value;
		}
	}
}
