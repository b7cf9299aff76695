/*
 * Loads, indexes and queries all entity types. load reads a path list and creates each type by
 * reflection from its XML root element name, then loads it. It then adds a PlantType for each
 * cultivable terrain tree prototype and calls init on every type with its list position. Types sit
 * in one master list, a per-class index keyed by exact runtime class, and a lazily filled cache
 * keyed by flag value. The queries scan these lists linearly, so they need load to have run first.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Type = System.Type;

namespace DawnOfMan
{
	/// <summary>
	/// The master list and class index stay null until load; destroy nulls the master list again,
	/// and that is what isLoaded checks.
	/// </summary>
	public class EntityTypeManager : TransientSingleton<EntityTypeManager>
	{
		private GameObject mModelParent = null;
		private List<EntityType> mEntityTypes = null;
		private Dictionary<Type, List<EntityType>> mEntityTypesByType = null;
		/// <summary>
		/// Unlike the two fields above, this cache exists before load, and load replaces it with an
		/// empty dictionary.
		/// </summary>
		private Dictionary<int, List<EntityType>> mEntityTypesByFlags = new Dictionary<int, List<EntityType>>();

		public const string EntityTypeListPath = "EntityTypes/entity_type_list";

		public EntityTypeManager()
		{
			mModelParent = new GameObject();
			mModelParent.name = "EntityTypeModels";
		}

		public bool isLoaded() { return mEntityTypes != null; }

		public override void destroy()
		{
			base.destroy();

			// Types are destroyed before the list is dropped; afterwards the class index and the
			// flag cache still hold their entries.
			if(mEntityTypes != null)
			{
				for(int i = 0; i < mEntityTypes.Count; i++)
				{
					mEntityTypes[i].destroy();
				}
			}

			mEntityTypes = null;
			GameObject.Destroy(mModelParent);
		}

		public void load()
		{
			List<string> filenames = Deserializer.getPathList(EntityTypeListPath);
			// All three collections are rebuilt, so calling load again discards earlier results
			// and cached flag queries without destroying the old types.
			mEntityTypes = new List<EntityType>();
			mEntityTypesByType = new Dictionary<Type, List<EntityType>>();
			mEntityTypesByFlags = new Dictionary<int, List<EntityType>>();
			
			string folderPath = Util.getFolderPath(EntityTypeListPath);

			for(int i = 0; i < filenames.Count; i++)
			{
				string path = filenames[i];
				string filename = path.Substring(path.LastIndexOf('/') + 1);
				// For an entry "Animals/Deer" the last segment is "Deer", giving folderPath +
				// "/Animals/Deer/" + the lower-cased form of "Deer". An entry with no '/' uses the
				// whole entry, because LastIndexOf returns -1.
				path = folderPath + "/" + path + "/" + Util.camelCaseToLowerCase(filename);
				
				EntityType entityType = createEntityType(path);

				// A null from createEntityType means no XML document was found for the path, and
				// it stops the whole load with an exception.
				if(entityType != null)
				{
					entityType.load(path);
					mEntityTypes.Add(entityType);
					addToTypeList(entityType);
				}
				else
				{
					throw new Exception("Could not create entity type: " + path);
				}
			}

			TerrainManager terrainManager = TerrainManager.CurrentInstance;

			int treeCount = terrainManager.getTreePrototypeCount();

			for(int i = 0; i < treeCount; i++)
			{
				TreePrototypeParameters prototype = terrainManager.getTreePrototype(i);

				// Plant types come from terrain tree prototypes rather than files. Each keeps its
				// prototype index and never has load called on it. TerrainManager.CurrentInstance
				// must be set before load.
				if(prototype.CultivationParameters.CanBeCultivated)
				{
					PlantType plantEntityType = new PlantType(PlantType.getPlantEntityTypeName(prototype), i);
					mEntityTypes.Add(plantEntityType);
					addToTypeList(plantEntityType);
				}
			}

			// init runs only once every type, file-based and plant, is in the list, and each type
			// gets its list position. For example, with 40 file types and 3 cultivable prototypes
			// the plants get 40, 41 and 42.
			int count = mEntityTypes.Count;
			
			for(int i = 0; i < count; i++)
			{
				mEntityTypes[i].init(i);
			}
			
			Debug.Log("Loaded " + mEntityTypes.Count + " entity types");
		}

		public void addToTypeList(EntityType entityType)
		{
			List<EntityType> list = null;

			// The key is the exact runtime class, so a subclass instance is listed only under its
			// own class, never under its base class.
			if(!mEntityTypesByType.TryGetValue(entityType.GetType(), out list))
			{
				list = new List<EntityType>();
				mEntityTypesByType[entityType.GetType()] = list;
			}

			list.Add(entityType);
		}

		public EntityType findById(string id)
		{
			// Linear scan with exact, case-sensitive string equality; the first match in load
			// order wins, and null comes back if there is none.
			for(int i = 0; i < mEntityTypes.Count; i++)
			{
				if(mEntityTypes[i].getId() == id) return mEntityTypes[i];
			}

			return null;
		}

		public T findById<T>(string id) where T : EntityType
		{
			// Searches only types whose exact class is T, through the class index.
			List<EntityType> list = getTypeEntities<T>();

			if(list != null)
			{
				int count = list.Count;

				for(int i = 0; i < count; i++)
				{
					if(list[i].getId() == id) return (T)list[i];
				}
			}

			return null;
		}

		public EntityType findByIdPartial(string id)
		{
			List<EntityType> list = mEntityTypes;

			if(list != null)
			{
				int count = list.Count;

				for(int i = 0; i < count; i++)
				{
					// Substring match: "fish" matches both "fishing_rod" and "raw_fish", and
					// whichever was loaded first is returned.
					if(mEntityTypes[i].getId().Contains(id)) return list[i];
				}
			}

			return null;
		}

		public T findByIdPartial<T>(string id) where T : EntityType
		{
			List<EntityType> list = getTypeEntities<T>();

			if(list != null)
			{
				int count = list.Count;

				for(int i = 0; i < count; i++)
				{
					if(list[i].getId().Contains(id)) return (T)list[i];
				}
			}

			return null;
		}

		public T findAnyOfType<T>() where T : EntityType
		{
			List<EntityType> list = getTypeEntities<T>();

			if(list != null && list.Count > 0)
			{
				return (T)list[0];
			}

			return null;
		}

		public static EntityType createEntityType(string path)
		{
			XmlElement doc = Deserializer.getDocumentElement(path);

			if(doc != null)
			{
				// The root element name picks the class: it is camel-cased and looked up in the
				// game namespace. That class needs a public parameterless constructor for
				// Activator.CreateInstance. An unknown name throws, while a missing document
				// returns null.
				string typeName = Util.lowerCaseToCamelCase(doc.Name);
				
				Type type = Type.GetType(GameConstants.NamespaceName + "." + typeName);
				
				if(type == null)
				{
					throw new Exception("Could not find entity type: " + typeName);
				}

				EntityType entityType = (EntityType)Activator.CreateInstance(type);
				return entityType;
			}

			return null;
		}

		/// <summary>
		/// Only searches for things that require the given tech
		/// </summary>
		public EntityType[] findDependentEntitites(TechType techType)
		{
			List<EntityType> foundDependents = new List<EntityType>();

			int count = mEntityTypes.Count;

			for(int i = 0; i < count; i++)
			{
				if(mEntityTypes[i].hasRequirement(techType))
				{
					if(!foundDependents.Contains(mEntityTypes[i]))
					{
						foundDependents.Add(mEntityTypes[i]);
					}
				}
			}

			return foundDependents.ToArray();
		}

		public AnimalType[] findDomesticatedAnimals(TechType techType)
		{
			List<AnimalType> foundDependents = new List<AnimalType>();

			List<EntityType> animals = getTypeEntities<AnimalType>();

			int count = animals.Count;

			for(int i = 0; i < count; i++)
			{
				AnimalType animal = (AnimalType)animals[i];

				// For each exact-class AnimalType whose domestication tech matches, this adds the
				// domesticated variant, not the wild animal itself.
				if(animal.getDomesticationTech() == techType)
				{
					foundDependents.Add(animal.getDomesticatedVariant());
				}
			}

			return foundDependents.ToArray();
		}

		public AnimalType findWildVariant(AnimalType animalType)
		{
			int count = mEntityTypes.Count;

			for(int i = 0; i < count; i++)
			{
				// Uses as, so subclasses of AnimalType are checked too; it returns the first
				// animal whose domesticated variant is the given type.
				AnimalType animal = mEntityTypes[i] as AnimalType;
				
				if(animal != null)
				{
					if(animal.getDomesticatedVariant() == animalType)
					{
						return animal;
					}
				}
			}

			return null;
		}

		public Recipe findRecipeForEntityType(EntityType entityType)
		{
			List<EntityType> list = getTypeEntities<Recipe>();

			for(int i = 0; i < list.Count; i++)
			{
				Recipe recipe = (Recipe)list[i];

				// Only the first output entry is compared, so a recipe that produces the type as
				// its second output is not found.
				if(recipe.getOutputs().getEntry(0).getEntityType() == entityType)
				{
					return recipe;
				}
			}

			return null;
		}

		public GameObject getModelParent() { return mModelParent; }

		public List<ResourceType> findEraTagged(Era era, EntityFlags flag)
		{
			List<ResourceType> list = new List<ResourceType>();

			List<EntityType> resources = getTypeEntities<ResourceType>();

			for(int i = 0; i < resources.Count; i++)
			{
				ResourceType resource = (ResourceType)resources[i];
				
				// Trade era bounds are inclusive: a resource with min era A and max era B matches
				// A, B and every era between.
				if(resource.hasAnyFlag(flag) && 
				   resource.getMinTradeEra() <= era &&
				   resource.getMaxTradeEra() >= era)
				{
					list.Add(resource);
				}
			}

			return list;
		}

		public List<T> findTagged<T>(EntityFlags flags) where T : EntityType
		{
			List<T> list = new List<T>();

			List<EntityType> entities = getTypeEntities<T>();

			for(int i = 0; i < entities.Count; i++)
			{
				T entity = (T)entities[i];

				if(entity != null)
				{
					if(entity.hasAnyFlag(flags))
					{
						list.Add(entity);
					}
				}
			}

			return list;
		}
		
		public List<ResourceType> findSubCategoryResources(SubCategory subCategory)
		{
			List<ResourceType> list = new List<ResourceType>(8);

			List<EntityType> entities = getTypeEntities<ResourceType>();
			
			for(int i = 0; i < entities.Count; i++)
			{
				ResourceType entity = (ResourceType)entities[i];
				
				if(entity != null)
				{
					if(entity.getSubCategory() == subCategory)
					{
						if(entity != null)
						{
							list.Add(entity);
						}
					}
				}
			}
			
			return list;
		}

		public List<ResourceType> findEraWithAttribute(Era era, ResourceAttribute attribute, int attributeValue)
		{
			List<ResourceType> list = new List<ResourceType>();
			
			List<EntityType> resources = getTypeEntities<ResourceType>();
			
			for(int i = 0; i < resources.Count; i++)
			{
				ResourceType resource = (ResourceType)resources[i];
				int resourceAttribute = resource.getAttribute(attribute);
				
				// int.MaxValue means any positive value: with it, an attribute of 3 passes and 0
				// fails. Otherwise only an exact match passes, so attributeValue 2 requires
				// exactly 2.
				if(attributeValue == int.MaxValue ?
				   resourceAttribute > 0 :
				   resourceAttribute == attributeValue)
				{
					if(resource.getMinTradeEra() <= era &&
					   resource.getMaxTradeEra() >= era)
					{
						list.Add(resource);
					}
				}
			}
			
			return list;
		}

		public List<ResourceType> findEraWithPrimaryAttribute(Era era, ResourceAttribute attribute)
		{
			List<ResourceType> list = new List<ResourceType>();
			
			List<EntityType> resources = getTypeEntities<ResourceType>();
			
			for(int i = 0; i < resources.Count; i++)
			{
				ResourceType resource = (ResourceType)resources[i];
				
				if(resource.getPrimaryAttribute() == attribute)
				{
					if(resource.getMinTradeEra() <= era &&
					   resource.getMaxTradeEra() >= era)
					{
						list.Add(resource);
					}
				}
			}
			
			return list;
		}

		public List<EntityType> findCraftedEntites(EntityType entityType)
		{
			List<EntityType> list = new List<EntityType>();

			for(int i = 0; i < mEntityTypes.Count; i++)
			{
				Recipe recipe = mEntityTypes[i] as Recipe;

				if(recipe != null)
				{
					if(recipe.getInputs().contains(entityType))
					{
						EntityAmounts outputs = recipe.getOutputs();

						for(int j = 0; j < outputs.getEntryCount(); j++)
						{
							EntityType output = outputs.getEntry(j).getEntityType();

							if(!list.Contains(output))
							{ list.Add(output); }
						}
					}
				}
			}

			return list;
		}

		public List<EntityType> findCraftedFromEntites(EntityType entityType)
		{
			List<EntityType> list = new List<EntityType>();
			
			for(int i = 0; i < mEntityTypes.Count; i++)
			{
				Recipe recipe = mEntityTypes[i] as Recipe;
				
				if(recipe != null)
				{
					// The reverse of findCraftedEntites: it gathers the inputs of every recipe
					// that produces the type, without duplicates.
					if(recipe.getOutputs().contains(entityType))
					{
						EntityAmounts inputs = recipe.getInputs();
						
						for(int j = 0; j < inputs.getEntryCount(); j++)
						{
							EntityType input = inputs.getEntry(j).getEntityType();
							
							if(!list.Contains(input))
							{ list.Add(input); }
						}
					}
				}
			}
			
			return list;
		}

		public List<EntityType> findProducedResources(StructureType structureType)
		{
			List<EntityType> list = new List<EntityType>();

			// Outputs are not deduplicated, so two recipes with the same output add it twice; a
			// structure with no recipe array gives an empty list.
			EntityTypeRef<Recipe>[] recipes = structureType.getRecipes();

			if(recipes != null)
			{
				for(int i = 0; i < recipes.Length; i++)
				{
					Recipe recipe = recipes[i].Value;

					for(int j = 0; j < recipe.getOutputs().getEntryCount(); j++)
					{
						list.Add(recipe.getOutputs().getEntry(j).getEntityType());
					}
				}
			}

			return list;
		}

		public List<EntityType> findBuiltEntites(EntityType entityType)
		{
			List<EntityType> list = new List<EntityType>();
			
			for(int i = 0; i < mEntityTypes.Count; i++)
			{
				BuildableType buildable = mEntityTypes[i] as BuildableType;
				
				if(buildable != null)
				{
					if(buildable.getCosts().contains(entityType))
					{
						list.Add(buildable);
					}
				}
			}
			
			return list;
		}

		public List<EntityType> getTypeEntities<T>()
		{
			List<EntityType> list = null;

			// Returns the stored list itself, not a copy, or null when no type of exactly class T
			// was loaded.
			if(mEntityTypesByType.TryGetValue(typeof(T), out list))
			{
				return list;
			}

			return null;
		}

		public List<T> findAllOfType<T>() where T : EntityType
		{
			List<T> list = new List<T>();

			for(int i = 0; i < mEntityTypes.Count; i++)
			{
				// Unlike getTypeEntities, is also matches subclasses, and the result is a new
				// list.
				if(mEntityTypes[i] is T)
				{
					list.Add((T)mEntityTypes[i]);
				}
			}

			return list;
		}

		public List<EntityType> getEntityTypes() { return mEntityTypes; }

		public TechType findEraTech(Era era)
		{
			List<EntityType> typeList = getTypeEntities<TechType>();

			for(int i = 0; i < typeList.Count; i++)
			{
				TechType tech = (TechType)typeList[i];

				// Returns the first TechType of exactly that class, in load order, that has the
				// given era and the EraTech flag.
				if(tech.getEra() == era && tech.hasAnyFlag(EntityFlags.EraTech))
				{
					return tech;
				}
			}

			return null;
		}

		public List<EntityType> getFlaggedEntityTypes(EntityFlags entityFlags)
		{
			List<EntityType> list;

			// Results are cached per flag value and not refreshed until load runs again. Callers
			// share the cached list, so changing it changes later results.
			if(mEntityTypesByFlags.TryGetValue((int)entityFlags, out list))
			{
				return list;
			}
			else
			{
				list = new List<EntityType>();

				for(int i = 0; i < mEntityTypes.Count; i++)
				{
					if(mEntityTypes[i].hasAnyFlag(entityFlags))
					{
						list.Add(mEntityTypes[i]);
					}
				}

				mEntityTypesByFlags.Add((int)entityFlags, list);

				return list;
			}
		}
	}
}
