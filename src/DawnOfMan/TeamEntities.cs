/*
 * Keeps per-team lookup lists of entities by category: humans, animals, predators, regular
 * structures, runtime type and entity-type index. init must run first, because it sizes the index
 * array from the number of entity types. add then files an entity into every list that applies,
 * creating lists lazily, and remove undoes the same filing. Getters hand out the live lists and
 * return null for a category nothing has been added to yet.
 */
using System;
using System.Collections.Generic;

namespace DawnOfMan
{
	/// <summary>
	/// Class that holds fast lookups for different types of entities in the game.
	/// </summary>
	public class TeamEntities
	{
		private List<Human> mHumans;
		private List<Animal> mAnimals;
		private List<Entity> mPredators;
		private List<Entity> mRegularStructures;
		private List<Entity>[] mEntitiesByEntityType;
		/// <summary>
		/// Keyed by exact runtime type, except that Human subclasses are also filed under Human. A
		/// query for any other base type, such as Animal, finds only entities whose runtime type is
		/// exactly that type.
		/// </summary>
		private Dictionary<Type, List<Entity>> mEntitiesByType = new Dictionary<Type, List<Entity>>();


		public void init()
		{
			mEntitiesByEntityType = new List<Entity>[MeldeMex.TransientSingleton<EntityTypeManager>.CurrentInstance.getEntityTypes().Count];
		}

		public void add(Entity entity)
		{
			if (entity is Human)
			{
				if (mHumans == null)
				{
					mHumans = new List<Human>();
				}

				mHumans.Add((Human)entity);

				// Subclasses of Human are also filed under Human itself, so
				// getTypeEntities<Human>() finds them; if the runtime type is exactly Human the
				// runtime type entry below covers it.
				if (entity.GetType() != typeof(Human))
				{
					addToTypeList(typeof(Human), entity);
				}
			}

			Animal animal = entity as Animal;
			if (animal != null)
			{
				if (mAnimals == null)
				{
					mAnimals = new List<Animal>();
				}

				mAnimals.Add(animal);

				// Predator status is read from the animal type at add time, and remove reads it
				// again, so the two must agree.
				if (animal.getAnimalType().isPredator())
				{
					if (mPredators == null)
					{
						mPredators = new List<Entity>();
					}
					mPredators.Add(animal);
				}
			}

			Structure structure = entity as Structure;
			if (structure != null)
			{
				// Only structures reporting isRegular at add time enter this list.
				if (structure.isRegular())
				{
					if (mRegularStructures == null)
					{
						mRegularStructures = new List<Entity>();
					}
					mRegularStructures.Add(structure);
				}
			}

			Type actualType = entity.GetType();
			addToTypeList(actualType, entity);

			// The index must be below the entity type count captured in init.
			int typeIndex = entity.getEntityType().getTypeIndex();

			List<Entity> entitiesOfType = mEntitiesByEntityType[typeIndex];
			if (entitiesOfType == null)
			{
				entitiesOfType = new List<Entity>();
				mEntitiesByEntityType[typeIndex] = entitiesOfType;
			}
			entitiesOfType.Add(entity);
		}

		private void addToTypeList(Type type, Entity entity)
		{
			List<Entity> list;
			if (!mEntitiesByType.TryGetValue(type, out list))
			{
				list = new List<Entity>();
				mEntitiesByType.Add(type, list);
			}
			list.Add(entity);
		}

		/// <summary>
		/// Expects the entity to have been added before and to still report the same entity type,
		/// predator status and regular status, because the lists and dictionary are indexed
		/// directly.
		/// </summary>
		public void remove(Entity entity)
		{
			if (entity == null)
			{
				throw new Exception("Trying to remove null entity");
			}

			if (entity.getEntityType() == null)
			{
				throw new Exception("Trying to remove entity with no type: " + entity.GetType());
			}


			if (entity is Human)
			{
				mHumans.Remove((Human)entity);
				// Undoes the extra Human entry from add. For an exact Human this is the same list
				// as the runtime-type removal below, whose Remove then finds nothing and returns
				// false.
				mEntitiesByType[typeof(Human)].Remove(entity);
			}

			Animal animal = entity as Animal;
			if (animal != null)
			{
				mAnimals.Remove(animal);

				if (animal.getAnimalType().isPredator())
				{
					mPredators.Remove(animal);
				}
			}

			Structure structure = entity as Structure;
			if (structure != null)
			{
				if (structure.isRegular())
				{
					mRegularStructures.Remove(structure);
				}
			}

			mEntitiesByType[entity.GetType()].Remove(entity);

			mEntitiesByEntityType[entity.getEntityType().getTypeIndex()].Remove(entity);
		}

		public List<Human> getHumans()
		{
			return mHumans;
		}

		public List<Animal> getAnimals()
		{
			return mAnimals;
		}

		public List<Entity> getPredators()
		{
			return mPredators;
		}

		public List<Entity> getRegularStructures()
		{
			return mRegularStructures;
		}

		/// <summary>
		/// Returns null when no entity of exactly that type has been added.
		/// </summary>
		public List<Entity> getTypeEntities<T>() where T : Entity
		{
			List<Entity> list = null;
			mEntitiesByType.TryGetValue(typeof(T), out list);
			return list;
		}

		public List<Entity> getTypeEntities(Type type)
		{
			List<Entity> list = null;
			mEntitiesByType.TryGetValue(type, out list);
			return list;
		}

		public List<Entity> getTypeEntities(EntityType entityType)
		{
			// May return null for an entity type with no entity added yet.
			return mEntitiesByEntityType[entityType.getTypeIndex()];
		}
	}
}
