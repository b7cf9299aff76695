/*
 * Models storage containers made of typed slots: each Slot holds up to a capacity of entities that
 * all share one entity type, and SlotStorage owns an array of slots built from SlotDefinition
 * entries. A new storage is set up by calling initState and then init; a loaded one, after
 * deserialize, goes through preInit, which rebuilds and refills the slots when the saved slot
 * count no longer matches the definitions, and then init. Slot add and remove calls keep each
 * entity's container pointing at the slot holding it. SlotStorage adds items by filling partly
 * used stacks before empty slots, merges small stacks after removals, and checks an optional list
 * of allowed entity type ids.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;


namespace DawnOfMan
{
	/// <summary>
	/// Describes a group of identical slots: Count copies, each able to hold Capacity entities of
	/// whatever the SlotType accepts; ResourceType is only read for SingleResource slots and by
	/// getSingleResourceType.
	/// </summary>
	public class SlotDefinition
	{
		public EntityTypeRef<ResourceType> ResourceType;
		public int Count = 0; // how many duplicate slots this has
		public int Capacity = 1; //number of resources in the slot before it's full
		public SlotType SlotType = SlotType.Resource;
		/// <summary>
		/// Sums Count over all definitions to give the number of Slot objects a storage needs, e.g.
		/// definitions with Count 2 and Count 3 give 5; an empty array gives 0.
		/// </summary>
		public static int countTotalSlots(SlotDefinition[] slotDefinition)
		{
			int count = 0;
			for (int i = 0 ; i != slotDefinition.Length ; ++i)
			{
				count += slotDefinition[i].Count;
			}

			return count;
		}
	}

	/// <summary>
	/// One slot in a SlotStorage; only the entity list is passed to the serializer, so parent,
	/// index, durability factor and definition must be supplied through init after loading.
	/// </summary>
	public class Slot : SelfSerializable
	{
		/// <summary>
		/// Rejects a null parent because getParent is later used for positions and for rebuilding
		/// storage; the definition is kept by reference and every capacity and type query reads it.
		/// </summary>
		public void init(PhysicalEntity parent, int index, float durabilityFactor, SlotDefinition slotDefinition)
		{
			if (parent == null)
			{
				throw new GameException("Slot parent is null");
			}

			mParent = parent;
			mIndex = index;
			mSlotDefinition = slotDefinition;
			mDurabilityFactor = durabilityFactor;
		}

		/// <summary>
		/// Refuses the entity when the slot is full, the slot type does not accept it, or it
		/// differs in type from the entities already held, so a slot never mixes types or exceeds
		/// its capacity.
		/// </summary>
		public void add(PhysicalEntity entity)
		{
			if (canStoreEntity(entity.getPhysicalEntityType()) == false)
			{
				throw new Exception("Trying to add " + entity.getName() + " to a slot of type " + mSlotDefinition.SlotType.ToString());
			}

			if (entity == null)
			{
				throw new Exception("Trying to add null entity to slot");
			}

			// With entities already present, the new one must match the type of the first, which
			// stands for the whole slot.
			if (mSaveState.Entities != null && mSaveState.Entities.Count > 0)
				if (mSaveState.Entities[0].getEntityType() != entity.getEntityType())
				{
					throw new Exception("Trying to add an entity of type " + mSaveState.Entities[0].getEntityType().getName()
					                    + ", to a slot of type: " + entity.getEntityType().getName());
				}

			// The list is created lazily, so an unused or freshly loaded empty slot may have a
			// null list; every reader checks for that.
			if (mSaveState.Entities == null)
			{
				mSaveState.Entities = new EntityList<PhysicalEntity>();
			}

			mSaveState.Entities.add(entity);
			// Back reference to this slot; remove and clear set it to null again, so an entity's
			// container matches the slot holding it.
			entity.setContainer(this);
		}

		/// <summary>
		/// Looks up by reference and returns the position in this slot, or -1 when absent or when
		/// the list was never created.
		/// </summary>
		public int find(PhysicalEntity entity)
		{
			if (mSaveState.Entities != null)
			{
				int count = mSaveState.Entities.Count;
				for (int i = 0 ; i != count ; ++i)
				{
					if (mSaveState.Entities[i] == entity)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the index of the first entity of the given type, or -1; since a slot holds a
		/// single type this is 0 or -1 once entities are present.
		/// </summary>
		public int find(PhysicalEntityType entityType)
		{
			if (mSaveState.Entities != null)
			{
				int count = mSaveState.Entities.Count;
				for (int i = 0 ; i != count ; ++i)
				{
					if (mSaveState.Entities[i].getEntityType() == entityType)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Detaches the entity at position i from this slot and hands it back to the caller; i must
		/// be a valid index into a non-null list.
		/// </summary>
		public PhysicalEntity remove(int i)
		{
			PhysicalEntity entity = mSaveState.Entities[i];
			entity.setContainer(null);
			mSaveState.Entities.removeAt(i);

			return entity;
		}

		/// <summary>
		/// Throws instead of returning false, so callers that may not hold the entity should call
		/// find first.
		/// </summary>
		public void remove(PhysicalEntity entity)
		{
			int index = find(entity);

			if (index == -1)
			{
				throw new Exception("Could not find entity to remove in slot: "+entity);
			}

			remove(index);
		}

		public int getAmount()
		{
			if (mSaveState.Entities != null)
			{
				return mSaveState.Entities.Count;
			}

			return 0;
		}

		/// <summary>
		/// Returns the type of the first entity as the type of the whole slot, or null when the
		/// slot is empty.
		/// </summary>
		public PhysicalEntityType getEntityType()
		{
			if (mSaveState.Entities != null)
			{
				if (mSaveState.Entities.Count > 0)
				{
					PhysicalEntity entity = mSaveState.Entities[0];
					return entity.getPhysicalEntityType();
				}
			}

			return null;
		}

		/// <summary>
		/// Full once the amount reaches Capacity; a definition with Capacity 0 makes the slot full
		/// even when empty.
		/// </summary>
		public bool isFull()
		{
			return getAmount() >= mSlotDefinition.Capacity;
		}

		public SlotType getSlotType()
		{
			return mSlotDefinition.SlotType;
		}

		public ResourceType getSingleResourceType()
		{
			return mSlotDefinition.ResourceType.Value;
		}

		public int getCapacity()
		{
			return mSlotDefinition.Capacity;
		}

		/// <summary>
		/// Free room in entities, e.g. capacity 5 holding 2 gives 3.
		/// </summary>
		public int getSpaceLeft()
		{
			return mSlotDefinition.Capacity - getAmount();
		}

		/// <summary>
		/// Returns the first entity as a Resource, or null when the slot is empty or holds a
		/// non-resource entity such as a human.
		/// </summary>
		public Resource getResource()
		{
			if (mSaveState.Entities != null)
			{
				if (mSaveState.Entities.Count > 0)
				{
					return mSaveState.Entities[0] as Resource;
				}
			}

			return null;
		}

		public PhysicalEntity getEntity(int i)
		{
			return mSaveState.Entities[i];
		}

		/// <summary>
		/// An empty slot decides by its SlotType: flag checks for tools, food, animal food and
		/// clothing, exact type for SingleResource, class checks for humans, animals and resources,
		/// and storage category for wood and rock; any other slot type refuses everything.
		/// </summary>
		public bool canStoreEntity(PhysicalEntityType entityType)
		{
			if (isFull() == true)
			{
				return false;
			}

			if (mSaveState.Entities == null || mSaveState.Entities.Count == 0)
			{
				switch (mSlotDefinition.SlotType)
				{
				case SlotType.Tool:
					return entityType.hasAnyFlag(EntityFlags.Tool);
				case SlotType.Food:
					return entityType.hasAnyFlag(EntityFlags.Food);
				case SlotType.AnimalFood:
					// Either flag is enough, so drinks and herbivore-edible items both fit an
					// animal food slot.
					return entityType.hasAnyFlag(EntityFlags.Drink | EntityFlags.HerbivoreEdible);
				case SlotType.Clothing:
					return entityType.hasAnyFlag(EntityFlags.Clothing);
				case SlotType.SingleResource:
					return entityType == mSlotDefinition.ResourceType.Value;
				case SlotType.Human:
					return entityType is HumanType;
				case SlotType.Animal:
					return entityType is AnimalType;
				case SlotType.Resource:
					return entityType is ResourceType;
				case SlotType.Wood:
					return entityType.getStorageCategory() == StorageCategory.Wood;
				case SlotType.Rock:
					return entityType.getStorageCategory() == StorageCategory.Rock;
				default:
					return false;
				}
			}
			else
			{
				// A non-empty slot ignores its SlotType rule and accepts only more of the type it
				// already holds.
				return getEntityType() == entityType;
			}
		}

		public float getDurabilityFactor()
		{
			return mDurabilityFactor;
		}

		public int getIndex()
		{
			return mIndex;
		}

		/// <summary>
		/// Clears each entity's container before dropping the list, so no entity keeps pointing at
		/// this slot.
		/// </summary>
		public void clear()
		{
			if (mSaveState.Entities == null)
			{
				return;
			}

			int count = mSaveState.Entities.Count;
			for (int i = 0 ; i != count ; ++i)
			{
				mSaveState.Entities[i].setContainer(null);
			}

			mSaveState.Entities.clear();
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public PhysicalEntity getParent()
		{
			return mParent;
		}

		/// <summary>
		/// Owner of the slot; its position is copied onto the contents in
		/// updatePositionsFromParent.
		/// </summary>
		PhysicalEntity mParent;
		/// <summary>
		/// Position of this slot within the SlotStorage array, assigned in order by
		/// SlotStorage.init.
		/// </summary>
		int mIndex;
		float mDurabilityFactor;
		SlotDefinition mSlotDefinition;
		class SaveState
		{
			public EntityList<PhysicalEntity> Entities;
		}

		/// <summary>
		/// Holds the only state passed to the serializer, the entity list, which may be null.
		/// </summary>
		SaveState mSaveState = new SaveState();
	}

	/// <summary>
	/// Collection of slots for one parent entity; a storage type restriction list, when present,
	/// limits which entity types any slot may receive.
	/// </summary>
	public class SlotStorage : SelfSerializable
	{
		/// <summary>
		/// Sizes the slot array from the definitions but leaves every element null; init must
		/// follow to create and configure the Slot objects.
		/// </summary>
		public void initState(SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions)
		{
			mStorageRestrictions = storageRestrictions;
			int slotDefinitionCount = slotDefinitions.Length;
			int totalSlotCount = 0;
			for (int i = 0; i != slotDefinitionCount; ++i)
			{
				totalSlotCount += slotDefinitions[i].Count;
			}

			mSaveState.Slots = new Slot[totalSlotCount];
			
			// Seeds the saved allowed id list from the restrictions; mStorageRestrictions is set
			// first so isAllowedEntity checks the list rather than allowing everything.
			if (storageRestrictions != null)
			{
				for (int i = 0; i != storageRestrictions.Length; ++i)
				{
					setAllowedEntity(storageRestrictions[i].Value, true);
				}
			}
		}

		/// <summary>
		/// Rebuilds storage for new definitions while keeping the parent and durability factor
		/// taken from the first existing slot; initState replaces the slot array, so init creates
		/// new Slot objects.
		/// </summary>
		public void recreateSlots(SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions)
		{
			//Save current parent and durability for slots
			Slot[] oldSlots = mSaveState.Slots;
			PhysicalEntity entity = oldSlots[0].getParent();
			
			initState(slotDefinitions, storageRestrictions);
			init(entity, slotDefinitions, storageRestrictions, oldSlots[0].getDurabilityFactor());
		}
		
		// build slots and remove as many entities as required to bring number down to the correct new slot number
		public void preInit(PhysicalEntity parent, SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions)
		{
			// first work out how many slots should exist and how many actually exist
			if (mSaveState.Slots.Length != SlotDefinition.countTotalSlots(slotDefinitions))
			{
				Debug.LogWarning("Replacing slots in "+ parent + " as savegame doesn't match definitions");
				
				// first empty all resources into slot storage
				List<PhysicalEntity> resources = new List<PhysicalEntity>();
				for (int i = 0; i < mSaveState.Slots.Length; i++)
				{
					Slot slot = mSaveState.Slots[i];
					// Removing index 0 repeatedly empties the slot and clears each entity's
					// container before it is collected.
					while (slot.getAmount() > 0)
					{
						resources.Add(slot.remove(0));
					}
				}
				
				//now re-init the storage		
				initState(slotDefinitions, storageRestrictions);

				// The durability factor comes from the parent's type here rather than from the old
				// slots.
				init(parent, slotDefinitions, storageRestrictions, parent.getPhysicalEntityType().getDurabilityFactor());
				
				//lastly put the resources back in slot storage
				for (int i = 0; i < resources.Count; i++)
				{
					PhysicalEntity resource = resources[i];
					bool addedResource = false;
					// Each entity goes into the first slot that accepts it, so earlier slots fill
					// before later ones and partly used stacks are not preferred as in addItem.
					for (int j = 0; j < mSaveState.Slots.Length; j++)
					{
						Slot slot = mSaveState.Slots[j];
						if (slot.canStoreEntity(resource.getPhysicalEntityType()))
						{
							slot.add(resource);
							addedResource = true;
							break;
						}
					}
					// if we failed to add resource to an appropriate slot then release it back into the world
					if (!addedResource)
					{
						resource.setManuallyActive(true);
						Being being = resource as Being;
						if (being != null)
						{
							being.setIdle(AnimationType.Count, 0f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Throws unless the slot array length equals the definitions' total Count, which initState
		/// or preInit must have ensured; this method never resizes the array.
		/// </summary>
		public void init(PhysicalEntity parent, SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions, float durabilityFactor)
		{
			mStorageRestrictions = storageRestrictions;
			int slotDefinitionCount = slotDefinitions.Length;
			// assumes everythign is correct here as preinit should have done the job
			if (mSaveState.Slots.Length != SlotDefinition.countTotalSlots(slotDefinitions))
			{
				throw new Exception("Slots don't match definitions");
			}
			
			int index = 0;
			//build slots out, and reassign any pre-existing ones
			for (int i = 0; i != slotDefinitionCount; ++i)
			{
				int slots = slotDefinitions[i].Count;
				//construct necessary slots with correct parameters
				for (int j = 0; j != slots; ++j)
				{
					// Existing Slot objects, such as those filled by deserialize, are kept with
					// their entities and only reconfigured; null entries get a new empty slot.
					if (mSaveState.Slots[index] == null)
					{
						mSaveState.Slots[index] = new Slot();
					}
					
					mSaveState.Slots[index].init(parent, index, durabilityFactor, slotDefinitions[i]);
					index++;
				}
			}
		}

		public int getSlotCount()
		{
			return mSaveState.Slots.Length;
		}

		public Slot getSlot(int i)
		{
			return mSaveState.Slots[i];
		}

		/// <summary>
		/// SlotType.Count means any slot type; the filter is applied only when choosing an empty
		/// slot, not when joining an existing stack.
		/// </summary>
		public bool addItem(PhysicalEntity entity, SlotType slotType = SlotType.Count)
		{
			if (entity == null)
			{
				throw new Exception("Trying to add null entity to slot");
			}
			
			// Disallowed types are rejected with false rather than an exception.
			if (isAllowedEntity(entity.getPhysicalEntityType()) == false)
			{
				return false;
			}
			
			int slotCount = mSaveState.Slots.Length;
			//first check for any existing slots that already contain this type of item
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot.canStoreEntity(entity.getPhysicalEntityType()) == false)
				{
					continue;
				}
				
				if (slot.getAmount() > 0)
				{
					slot.add(entity);
					return true;
				}
			}
			
			//then check for empty slots
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot.canStoreEntity(entity.getPhysicalEntityType()) == false)
				{
					continue;
				}
				
				if (slotType == SlotType.Count || slotType == slot.getSlotType())
				{
					slot.add(entity);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds each entity on its own and counts successes; entities that did not fit are not
		/// reported individually.
		/// </summary>
		public int addItems(List<PhysicalEntity> entities, SlotType slotType)
		{
			int count = entities.Count;
			int addedItemCount = 0;
			for (int i = 0; i != count; ++i)
			{
				if (addItem(entities[i], slotType))
				{
					++addedItemCount;
				}
			}

			return addedItemCount;
		}

		//removes a single of the entity type from first slot that has any of that item or null if none
		public PhysicalEntity removeItem(PhysicalEntityType entityType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				int find = slot.find(entityType);
				
				if (find >= 0)
				{
					PhysicalEntity entity = slot.remove(find);
					tryCondense(slot);
					
					return entity;
				}
			}
			
			return null;//could not find single resource
		}
		
		//try to remove the specific entity from the slots leaving it empty if it could be removed
		public bool removeItem(PhysicalEntity entity)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				int find = slot.find(entity);
				
				if (find >= 0)
				{
					if (slot.remove(find) != null)
					{
						tryCondense(slot);
						return true;
					}
				}
			}
			
			return false;
		}

		// removes specific number of physical entities
		public List<PhysicalEntity> removeItems(PhysicalEntityType entityType, int amount)
		{
			List<PhysicalEntity> entities = new List<PhysicalEntity>();
			for (int i = 0; i != amount; ++i)
			{
				PhysicalEntity entity = removeItem(entityType);
				if (entity != null)
				{
					entities.Add(entity);
				}
				else
				{
					break;
				}
			}
			
			return entities;
		}

		/// <summary>
		/// Merges the slot just reduced with another partial stack when they share slot type and
		/// entity type and the sum fits in the other slot's capacity; single-capacity slots and
		/// emptied slots are skipped.
		/// </summary>
		void tryCondense(Slot candidateSlot)
		{
			
			if (candidateSlot.getAmount() > 0 && candidateSlot.getCapacity() > 1)
			{
				EntityType contents = candidateSlot.getEntityType();
				int slotCount = mSaveState.Slots.Length;
				for (int i = 0; i != slotCount; ++i)
				{
					Slot slot = mSaveState.Slots[i];
					
					if(slot != candidateSlot && slot.getAmount() > 0 && 
					   slot.getSlotType() == candidateSlot.getSlotType() && 
					   slot.getEntityType() == contents)
					{
						if(slot.getAmount()+candidateSlot.getAmount() <= slot.getCapacity())
						{
							// The smaller stack moves into the larger one, e.g. candidate 2 and
							// other 3 with capacity 5 leaves the other slot at 5 and the candidate
							// empty; on a tie the other slot moves into the candidate.
							if(candidateSlot.getAmount() < slot.getAmount())
							{
								condense(candidateSlot, slot);
							}
							else
							{
								condense(slot, candidateSlot);
							}
							// At most one merge happens per call.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves entities one at a time from the front; the caller's capacity check keeps
		/// destination.add from refusing an entity partway through.
		/// </summary>
		void condense(Slot source, Slot destination)
		{
			while(source.getAmount() > 0)
			{
				PhysicalEntity entity = source.getEntity(0);
				source.remove(0);
				destination.add(entity);
			}
		}

		/// <summary>
		/// Returns the first entity of the first non-empty slot of the given type, or null.
		/// </summary>
		public PhysicalEntity getFirstItem(SlotType slotType = SlotType.Resource)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot.getSlotType() != slotType)
				{
					continue;
				}
				
				int amount = slot.getAmount();
				if (amount > 0)
				{
					return slot.getEntity(0);
				}
			}
			
			return null;
		}

		/// <summary>
		/// Sums whole slot amounts for slots whose first entity has exactly this type; empty slots
		/// report a null type and are skipped for any non-null argument.
		/// </summary>
		public int countOfType(PhysicalEntityType entityType)
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getEntityType() == entityType)
				{
					count += mSaveState.Slots[i].getAmount();
				}
			}

			return count;
		}

		/// <summary>
		/// The empty-slot check comes first because getEntityType returns null for an empty slot.
		/// </summary>
		public int countOfType(EntityFlags entityFlags)
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot.getAmount() > 0)
				{
					if (slot.getEntityType().hasAnyFlag(entityFlags))
					{
						count += slot.getAmount();
					}
				}
			}
			return count;
		}

		public int countResources()
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				count += mSaveState.Slots[i].getAmount();
			}
			return count;
		}

		/// <summary>
		/// The lock state of the first entity decides whether the whole slot's amount is counted.
		/// </summary>
		public int countOfTypeWithLockedState(ResourceType resourceType, bool locked)
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				var slot = mSaveState.Slots[i];
				if (slot.getEntityType() == resourceType)
				{
					Resource resource = slot.getEntity(0) as Resource;
					if (resource != null && resource.isLocked() == locked)
					{
						count += mSaveState.Slots[i].getAmount();
					}
				}
			}
			return count;
		}

		/// Checks all resources stored against lock agrument and returns summary EntityAmounts
		public EntityAmounts findLockedStateResources(bool lockedState)
		{
			EntityAmounts resources = null;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				var slot = mSaveState.Slots[i];
				int amount = slot.getAmount();
				for (int j = 0; j != amount; ++j)
				{
					Resource resource = slot.getEntity(j) as Resource;
					if (resource != null && resource.isLocked() == lockedState)
					{
						if (resources == null)
						{
							resources = new EntityAmounts();
						}

						resources.add(resource.getResourceType(), 1);
					}
				}
			}

			return resources;
		}

		//Counts space for the item AND amount of items left inside the slot
		public int countSpaceLeft(PhysicalEntityType entityType)
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].canStoreEntity(entityType))
				{
					count += mSaveState.Slots[i].getSpaceLeft();
				}
			}
			return count;
		}

		//Counts the capacity of the empty slots of the given type
		public int countEmptySlots(SlotType slotType)
		{
			int count = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getAmount() == 0 && mSaveState.Slots[i].getSlotType() == slotType)
				{
					count += mSaveState.Slots[i].getCapacity();
				}
			}
			return count;
		}

		/// <summary>
		/// Fill ratio over all slots of the type, e.g. 3 stored in a total capacity of 10 gives
		/// 0.3; no slots of that type gives 0.
		/// </summary>
		public float calculateSlotFillRatio(SlotType slotType)
		{
			int slotCapacity = 0;
			int slotAmount = 0;
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getSlotType() == slotType)
				{
					slotCapacity += mSaveState.Slots[i].getCapacity();
					slotAmount += mSaveState.Slots[i].getAmount();
				}
			}
			if (slotCapacity == 0)
			{
				return 0.0f;
			}
			return (float)slotAmount / (float)slotCapacity;
		}

		public bool anyEmptySlots(SlotType slotType = SlotType.Resource)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				if (slot.getSlotType() == slotType)
				{
					if (slot.getAmount() == 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Only the first entity of each slot is examined; the strictly highest attribute wins, a
		/// power of 0 is never chosen, and ResourceAttribute.Count returns null at once.
		/// </summary>
		public Resource findTool(ResourceAttribute attribute, bool freeOnly = false)
		{
			int bestPower = 0;
			Resource tool = null;
			
			if (mSaveState.Slots != null)
			{
				if (attribute != ResourceAttribute.Count)
				{
					int slotCount = mSaveState.Slots.Length;
					for (int i = 0; i != slotCount; ++i)
					{
						if (mSaveState.Slots[i].getAmount() > 0)
						{
							Resource resource = mSaveState.Slots[i].getEntity(0) as Resource;
							
							if (resource != null)
							{
								// With freeOnly set, resources that any targeter points at are
								// skipped.
								if (!freeOnly || resource.getTargeterCount() == 0)
								{
									int power = resource.getResourceType().getAttribute(attribute);
									if (power > bestPower)
									{
										tool = resource;
										bestPower = power;
									}
								}
							}
						}
					}
				}
			}

			return tool;
		}
		/// <summary>
		/// Returns the first entity of the first non-empty slot whose type has any of the given
		/// flags, or null.
		/// </summary>
		public PhysicalEntity findOfType(EntityFlags flag)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot != null && slot.getAmount() > 0)
				{
					PhysicalEntity physicalEntity = slot.getEntity(0);
					
					if (physicalEntity != null)
					{
						if (physicalEntity.getEntityType().hasAnyFlag(flag))
						{
							return physicalEntity;
						}
					}
				}
			}
			
			return null;
		}
		
		public Resource findInSlotType(SlotType slotType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot != null && slot.getAmount() > 0)
				{
					if (slot.getSlotType() == slotType)
					{
						Resource resource = slot.getEntity(0) as Resource;
							
						if (resource != null)
						{
							return resource;
						}
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Checks only each slot's first entity, which is enough because a slot holds a single
		/// type.
		/// </summary>
		public Resource findOfType(ResourceType resourceType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];

				if (slot.getAmount() > 0)
				{
					Resource resource = slot.getEntity(0) as Resource;

					if (resource != null)
					{
						if (resource.getResourceType() == resourceType)
						{
							return resource;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scans every entity because lock state can differ between entities of the same type in
		/// one slot.
		/// </summary>
		public Resource findItemWithLockedState(ResourceType resourceType, bool locked)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				int amount = slot.getAmount();
				for (int j = 0; j != amount; ++j)
				{
					Resource resource = slot.getEntity(j) as Resource;
					
					if (resource != null)
					{
						if (resource.getResourceType() == resourceType && resource.isLocked() == locked)
						{
							return resource;
						}
					}
				}
			}
			
			return null;
		}

		public bool containsAnyLockedEntities()
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				int amount = slot.getAmount();
				for (int j = 0; j != amount; ++j)
				{
					Resource resource = slot.getEntity(j) as Resource;
					
					if (resource != null && resource.isLocked())
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Combines the storage's allowed type list with the per-slot rules; true means at least
		/// one slot would accept the type right now.
		/// </summary>
		public bool canStoreEntity(PhysicalEntityType entityType)
		{
			if (isAllowedEntity(entityType))
			{
				int slotCount = mSaveState.Slots.Length;
				for (int i = 0; i != slotCount; ++i)
				{
					if (mSaveState.Slots[i].canStoreEntity(entityType))
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool anySpaceLeft(SlotType slotType = SlotType.Resource)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getSlotType() == slotType && mSaveState.Slots[i].isFull() == false)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty slot reports a null type, which never matches T, so the amount check only
		/// confirms what the type check implies.
		/// </summary>
		public bool containsAny<T>() where T : PhysicalEntityType
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getEntityType() is T)
				{
					if (mSaveState.Slots[i].getAmount() > 0)
					{
						return true;
					}
				}
			}
			return false;
		}
		public bool containsAny(EntityType entityType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getAmount() > 0)
				{
					if (mSaveState.Slots[i].getEntityType() == entityType)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool containsAny(SlotType slotType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if (mSaveState.Slots[i].getAmount() > 0)
				{
					if (mSaveState.Slots[i].getSlotType() == slotType && mSaveState.Slots[i].getAmount() > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when some slot of this type is neither empty nor at capacity, a stack that
		/// addItem's first pass would join.
		/// </summary>
		public bool containsUnfilledSlots(EntityType entityType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				int amount = mSaveState.Slots[i].getAmount();
				if (amount > 0 && amount < mSaveState.Slots[i].getCapacity())
				{
					if (mSaveState.Slots[i].getEntityType() == entityType)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same test as canStoreEntity: the type must be allowed and some slot must accept it.
		/// </summary>
		public bool hasResourceSpace(PhysicalEntityType entityTypeToStore)
		{
			if (isAllowedEntity(entityTypeToStore) == false)
			{
				return false;
			}
			
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				
				if (slot.canStoreEntity(entityTypeToStore))
				{
					return true;
				}
			}
			
			return false;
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
		/// Moves every stored entity to its slot's parent position so contents follow the parent.
		/// </summary>
		public void updatePositionsFromParent()
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				Slot slot = mSaveState.Slots[i];
				Vector3 parentPosition = slot.getParent().getPosition();
				int slotEntityCount = slot.getAmount();
				for(int j = 0; j != slotEntityCount; ++j)
				{
					slot.getEntity(j).setPosition(parentPosition);
				}
			}
		}
		public bool hasAnySlotsOfType(SlotType slotType)
		{
			int slotCount = mSaveState.Slots.Length;
			for (int i = 0; i != slotCount; ++i)
			{
				if(mSaveState.Slots[i].getSlotType() == slotType)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// With no storage restrictions every type is allowed; otherwise the type's id must be in
		/// the saved allowed list, and an empty or null list allows nothing.
		/// </summary>
		public bool isAllowedEntity(EntityType entitytType)
		{
			if (mStorageRestrictions == null)
			{
				return true;
			}
			if (mSaveState.AllowedResources != null)
			{
				for (int i = 0; i < mSaveState.AllowedResources.Count; ++i)
				{
					if (mSaveState.AllowedResources[i] == entitytType.getId())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adding skips ids that are already allowed, so duplicates are not stored; removal drops
		/// only the first matching id.
		/// </summary>
		public void setAllowedEntity(EntityType entityType, bool value)
		{
			if (value)
			{
				if (!isAllowedEntity(entityType))
				{
					if (mSaveState.AllowedResources == null)
					{
						mSaveState.AllowedResources = new List<string>();
					}
					
					mSaveState.AllowedResources.Add(entityType.getId());
				}
			}
			else
			{
				if (mSaveState.AllowedResources != null)
				{
					for (int i = 0; i < mSaveState.AllowedResources.Count; ++i)
					{
						if (mSaveState.AllowedResources[i] == entityType.getId())
						{
							mSaveState.AllowedResources.RemoveAt(i);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Taken from the definitions at initState or init and not part of the save state, so it
		/// must be set again after loading before isAllowedEntity is called.
		/// </summary>
		private EntityTypeRef<EntityType>[] mStorageRestrictions;

		/// <summary>
		/// Saved state of the storage: the slot array and the ids of allowed entity types, which
		/// persist across saves.
		/// </summary>
		private class SaveState
		{
			public Slot[] Slots;
			public List<string> AllowedResources = null;
		}
		
		private SaveState mSaveState = new SaveState();
	}
}
