/*
 * Keeps every entity of a game session in one ordered list, plus indexes by team, by type (through
 * TeamEntities), by resource attribute and by resource sub-category. It also drives the per-step
 * update, the staggered tick and the deferred destruction of those entities. Creation goes through
 * createEntity, which takes an id from the saved counter, initialises the entity and registers it
 * in every index. destroyPhysicalEntity only queues an entity; the next fixedUpdate runs
 * removeEntity to take it back out of the same indexes and then destroys it. After loading, init
 * must run so the restored list is initialised again and re-indexed. The remaining methods answer
 * queries: ray and rectangle picking, placement checks, counts, and nearest or best-scoring
 * searches that hand predicate or score callbacks to EntitySearch.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Other code, and several methods here, reach the live instance through
    /// TransientSingleton&lt;EntityManager&gt;.CurrentInstance. Saving and loading only move the
    /// SaveState object. Every other field is either built in the constructor or rebuilt in init
    /// from the saved entity list.
    /// </summary>
    public class EntityManager : TransientSingleton<EntityManager>, SelfSerializable
    {
        /// <summary>
        /// Holds everything that goes into a save: the entity list, the id counter and the cooldown
        /// for the unstored-resource search. The team, type, attribute and category indexes are not
        /// stored here, because init rebuilds them from Entities.
        /// </summary>
        private class SaveState
        {
            /// <summary>
            /// After construction this is the same list object as mEntities, so entities created
            /// before a save are written out. Deserialization can put a different list here, which
            /// is why init copies it back into mEntities.
            /// </summary>
            public List<Entity> Entities;
            /// <summary>
            /// A fresh state hands out 1 first. createEntity post-increments this once per entity,
            /// and the counter is saved, so ids keep climbing after a reload instead of restarting.
            /// </summary>
            public int NextId = 1;
            /// <summary>
            /// While this is positive, findBestUnstoredResource returns null without scanning. A
            /// failed search sets it to 1, and fixedUpdate subtracts each positive time step from
            /// it.
            /// </summary>
            public float FindUnstoredResourceCooldown = 0;
        }

        /// <summary>
        /// Root GameObject named "Entities". getParentObject hangs one child per entity class under
        /// it. destroy removes it with UnityEngine.Object.Destroy.
        /// </summary>
        private GameObject mParentObject;
        /// <summary>
        /// Filled lazily by getParentObject, one entry per runtime entity class, keyed by GetType()
        /// and not by EntityType.
        /// </summary>
        private Dictionary<Type, GameObject> mParentObjects;
        private SaveState mState = new SaveState();
        /// <summary>
        /// Master list of registered entities. The index of an entity in it decides which frame it
        /// ticks on in fixedUpdate (i &amp; 63), so removals shift which frame later entities tick
        /// on.
        /// </summary>
        private List<Entity> mEntities;
        /// <summary>
        /// Subset of entities whose hasToUpdate was true when registered. These are updated on
        /// every positive fixed step, not only on their tick frame.
        /// </summary>
        private List<Entity> mEntitiesToUpdate;
        /// <summary>
        /// Entities queued by destroyPhysicalEntity. They stay in every index until the next
        /// fixedUpdate, so getFirstEntity, findRemovableAnimal and findUnbuildTransports check this
        /// list to skip them.
        /// </summary>
        private List<Entity> mEntitiesPendingDestruction;
        /// <summary>
        /// Cache for getAiRules: the first being with a given rule id builds the list, and every
        /// later being with that id shares it.
        /// </summary>
        private Dictionary<string, AiRuleList> mAiRuleLists;
        /// <summary>
        /// One TeamEntities per slot, indexed by (int)Team. The constructor fills the four slots
        /// and init initialises them.
        /// </summary>
        private TeamEntities[] mTeamEntities = new TeamEntities[4];
        /// <summary>
        /// Index over all teams. It backs getTypeEntities, getHumans, getAnimals, getPredators and
        /// getRegularStructures when no team is given.
        /// </summary>
        private TeamEntities mAllEntities = new TeamEntities();
        /// <summary>
        /// One list per ResourceAttribute index from 0 to 8. A resource is in every list whose
        /// attribute value on its type is above zero. The arrays stay null until the first resource
        /// is registered, and then all nine are created, including the empty ones.
        /// </summary>
        private List<Resource>[] mAttributeResources = new List<Resource>[9];
        /// <summary>
        /// One list per sub-category index, each created when the first resource of that
        /// sub-category is registered. A slot with no resource so far stays null, and
        /// getSubCategoryCount returns 0 for it.
        /// </summary>
        private List<Resource>[] mCategoryResources = new List<Resource>[16];
        private NavigationGraph mNavigationGraph;
        private MissileManager mMissileManager;
        /// <summary>
        /// Flipped by Ctrl+Shift+K in onGui and read by shouldShowMarkers.
        /// </summary>
        bool mShouldShowMarkers = true;
        /// <summary>
        /// Measures anyResourcesAvailable. The two timers below measure the update pass and the
        /// tick pass of fixedUpdate.
        /// </summary>
        PerformanceTimer mTimerAnyResourcesAvailable = new PerformanceTimer("Any resources available", 1);
        PerformanceTimer mUpdateTimer = new PerformanceTimer("Update Entities", 0);
        PerformanceTimer mTickTimer = new PerformanceTimer("Tick Entities", 0);

        /// <summary>
        /// Builds empty indexes and the root GameObject. Entities are not created here; they arrive
        /// through createEntity or through deserialization followed by init.
        /// </summary>
        public EntityManager(NavigationGraph navigationGraph)
        {
            mNavigationGraph = navigationGraph;
            mMissileManager = new MissileManager();
            mParentObjects = new Dictionary<Type, GameObject>();
            mEntities = new List<Entity>();
            mEntitiesToUpdate = new List<Entity>();
            mEntitiesPendingDestruction = new List<Entity>();
            mAiRuleLists = new Dictionary<string, AiRuleList>();

            // Each team slot needs its own TeamEntities before init can initialise it and
            // addEntityToDictionaries can fill it.
            for (int i = 0; i < 4; ++i)
                mTeamEntities[i] = new TeamEntities();

            mParentObject = new GameObject();
            mParentObject.name = "Entities";  

            // Links the saved list to the live list, so entities added with createEntity before
            // any load end up in the next save.
            mState.Entities = mEntities;
        }

        /// <summary>
        /// Must run after construction, or after deserialize, and before entities are queried.
        /// Every entity gets preInit first and init in a second pass, so when any entity's init
        /// runs, all entities of the list have already had preInit. Indexing happens in the second
        /// pass, right after each entity's own init.
        /// </summary>
        public void init()
        {
            // The team indexes and the global index are initialised before the loop below adds the
            // restored entities to them.
            for (int i = 0; i < 4; ++i)
            {
                mTeamEntities[i].init();
            }
            mAllEntities.init();

            // Takes over the list that deserialize may have put into mState. Without this,
            // mEntities would keep pointing at the list made in the constructor.
            mEntities = mState.Entities;
            for (int i = 0; i < mEntities.Count; ++i)
            {
                Entity entity = mEntities[i];
                entity.preInit();
            }
            for (int i = 0; i < mEntities.Count; ++i)
            {
                Entity entity = mEntities[i];
                entity.init();
                // Rebuilds every index from the restored list, because none of the indexes are
                // saved.
                addEntityToDictionaries(entity);
            }
        }

        /// <summary>
        /// Only SaveState is written. Indexes, cached AI rules and parent GameObjects are rebuilt
        /// after loading.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        /// <summary>
        /// Fills mState in place. init must follow, because mEntities and the indexes still reflect
        /// the state from before the load.
        /// </summary>
        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        /// <summary>
        /// Registers an entity in the global index, in its team index, in the resource attribute
        /// and sub-category lists when it is a Resource, and in the update list when it asks for
        /// updates. removeEntity undoes each step. For example, a resource whose type has value 3
        /// for attribute index 2 and 0 for every other attribute goes into mAttributeResources[2]
        /// only, plus the list for its sub-category.
        /// </summary>
        private void addEntityToDictionaries(Entity entity)
        {
            mAllEntities.add(entity);
            // The team enum value is used directly as an index into the four-slot array.
            mTeamEntities[(int)entity.getTeam()].add(entity);

            Resource resource = entity as Resource;
            if (resource != null)
            {
                // Nine iterations, one per slot of mAttributeResources, with the index cast to
                // ResourceAttribute.
                for (int i = 0; i < 9; ++i)
                {
                    // Every attribute list is created on the first resource even if it stays
                    // empty. After that, getAttributeResources returns an empty list rather than
                    // null.
                    if (mAttributeResources[i] == null)
                        mAttributeResources[i] = new List<Resource>();
                    if (resource.getResourceType().getAttribute((ResourceAttribute)i) > 0)
                        mAttributeResources[i].Add(resource);
                }

                {
                    // The sub-category enum value indexes the 16-slot array.
                    int subCategory = (int)resource.getResourceType().getSubCategory();

                    if (mCategoryResources[subCategory] == null)
                        mCategoryResources[subCategory] = new List<Resource>();
                    mCategoryResources[subCategory].Add(resource);
                }
            }
            // hasToUpdate is asked once at registration. removeEntity asks again when taking the
            // entity out of the update list.
            if (entity.hasToUpdate())
                mEntitiesToUpdate.Add(entity);
        }

        public Buildable createBuildable(Type type, BuildableType buildableType, Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, WallModel wallModel = WallModel.Count)
        {
            // The created object is cast to Buildable, so a type that is not a Buildable throws
            // InvalidCastException after it has already been created and registered.
            return (Buildable)createEntity(type, buildableType, new EntityParameters(position, rotation, variant, buildProgress, pendingMaterials, wallModel));
        }

        public Buildable createTransport(Type type, BuildableType buildableType, Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, Structure producerStructure)
        {
            // Same path as createBuildable, but the parameters carry the structure that produced
            // the transport. findUnbuildTransports and isUnbuilt later match on that structure.
            return (Buildable)createEntity(type, buildableType, new EntityParameters(position, rotation, variant, buildProgress, pendingMaterials, producerStructure));
        }

        public Buildable createBridge(BuildableType buildableType, Vector3 position, Quaternion rotation, EntityAmounts pendingMaterials, float length)
        {
            // Bridges are always instantiated as Structure, whatever the buildable type. The
            // length is handed on through the parameters.
            return (Buildable)createEntity(typeof(Structure), buildableType, new EntityParameters(position, rotation, pendingMaterials, length));
        }

        public Resource createResource(ResourceType resourceType, Vector3 position)
        {
            // Uses parameters that carry only a position. Any other setting is left to
            // EntityParameters.
            return createEntity<Resource>(resourceType, new EntityParameters(position));
        }

        public Resource createResource(string entityId, Vector3 position)
        {
            return createEntity<Resource>(entityId, new EntityParameters(position));
        }

        public Resource createResourceOnFloor(ResourceType resourceType, Vector3 position)
        {
            return createEntityOnFloor<Resource>(resourceType, new EntityParameters(position));
        }

        /// <summary>
        /// The parameters are changed in place by snapToFloor for this entity type before creation.
        /// A caller reusing the same parameters object gets the snapped position.
        /// </summary>
        public T createEntityOnFloor<T>(EntityType entityType, EntityParameters parameters) where T : Entity, new()
        {
            parameters.snapToFloor(entityType);

            return createEntity<T>(entityType, parameters);
        }

        public PhysicalEntity createEntityOnFloor(Type type, EntityType entityType, EntityParameters parameters)
        {
            parameters.snapToFloor(entityType);
            // Cast to PhysicalEntity, so a non-physical type throws after the entity has already
            // been created and registered.
            return (PhysicalEntity)createEntity(type, entityType, parameters);
        }

        public T createEntityOnFloor<T>(string entityId, EntityParameters parameters) where T : Entity, new()
        {
            // The type is looked up once for snapping and again inside createEntity<T>(string).
            // Only the second lookup throws when the id is unknown.
            parameters.snapToFloor(TransientSingleton<EntityTypeManager>.CurrentInstance.findById(entityId));
            return createEntity<T>(entityId, parameters);
        }

        /// <summary>
        /// Resolves the id through EntityTypeManager and throws with the id in the message when no
        /// type matches. Otherwise it goes on through the generic overload.
        /// </summary>
        public T createEntity<T>(string entityId, EntityParameters parameters = null) where T : Entity, new()
        {
            EntityType entityType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById(entityId);
            if (entityType == null)
                throw new Exception("Could not find entity with id: " + entityId);
            return createEntity<T>(entityType, parameters);
        }

        public T createEntity<T>(EntityType entityType, EntityParameters parameters = null) where T : Entity, new()
        {
            // T decides which class is instantiated, while entityType supplies the data. This is
            // how one class, such as Resource, serves many entity types.
            return (T)createEntity(typeof(T), entityType, parameters);
        }

        /// <summary>
        /// Core creation path used by every create and morph method. The id is taken from the
        /// counter, initState and init run, and only then is the entity appended and indexed, so
        /// its own init runs before it is in mEntities. For example, with NextId at 42 the entity
        /// gets id 42 and the counter becomes 43. Activator.CreateInstance needs a public
        /// parameterless constructor; the generic overloads enforce that with new(), this one does
        /// not.
        /// </summary>
        public Entity createEntity(Type type, EntityType entityType, EntityParameters parameters)
        {
            Entity entity = (Entity)Activator.CreateInstance(type);
            entity.initState(mState.NextId++, entityType, parameters);
            entity.init();

            mEntities.Add(entity);
            addEntityToDictionaries(entity);

            return entity;
        }

        /// <summary>
        /// Tears down the missiles first, then calls destroy on every entity. Entities queued for
        /// destruction are destroyed here too, but end is not called as it is in fixedUpdate.
        /// mEntities and mParentObjects become null, so no query may run after this.
        /// </summary>
        public override void destroy()
        {
            mMissileManager.destroy();

            for (int i = 0; i < mEntities.Count; ++i)
                mEntities[i].destroy();
            mEntities = null;
            mParentObjects = null;
            UnityEngine.Object.Destroy(mParentObject);
            base.destroy();
        }

        /// <summary>
        /// Destruction is deferred. The entity leaves its container slot and the selection at once,
        /// but stays in every index until the next fixedUpdate. Calling this on an entity already
        /// destroyed throws. Queuing the same entity a second time is ignored.
        /// </summary>
        public void destroyPhysicalEntity(PhysicalEntity entity)
        {
            if (entity.isDestroyed())
                throw new Exception("Trying to destroy destroyed entity: " + entity.GetType());

            // List.Contains is a linear scan over the queue, which is normally short.
            if (mEntitiesPendingDestruction.Contains(entity))
                return;

            Slot container = entity.getContainer();
            if (container != null)
                container.remove(entity);

            if (TransientSingleton<Selection>.CurrentInstance.isSelected(entity))
            {
                TransientSingleton<Selection>.CurrentInstance.remove(entity);

                // The GUI is asked to refresh only when the selection actually changed.
                TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
            }

            mEntitiesPendingDestruction.Add(entity);
        }

        /// <summary>
        /// True from the destroyPhysicalEntity call until the queue is cleared at the end of the
        /// next fixedUpdate.
        /// </summary>
        public bool isPendingDestruction(PhysicalEntity entity)
        {
            return mEntitiesPendingDestruction.Contains(entity);
        }

        /// <summary>
        /// The replacement keeps the old being's runtime class, position, rotation, age and gender,
        /// and takes the new type and a new id. Both beings exist and are indexed until the old one
        /// is removed on the next fixedUpdate.
        /// </summary>
        public Being morphBeing(Being being, BeingType newType)
        {
            Being newBeing = (Being)createEntity(being.GetType(), newType, new EntityParameters(being.getPosition(), being.getRotation(), being.getAge(), being.getGender()));
            destroyPhysicalEntity(being);
            return newBeing;
        }

        public T morphBeing<T>(Human human) where T : PhysicalEntity, new()
        {
            // Unlike the other overload, T picks the class, the type is the human's own human
            // type, and the name is carried over as well.
            T newBeing = createEntity<T>(human.getHumanType(), new EntityParameters(human.getPosition(), human.getRotation(), human.getAge(), human.getGender(), human.getName()));
            destroyPhysicalEntity(human);
            return newBeing;
        }

        /// <summary>
        /// Returns the selectable, non-plant entity nearest to the ray origin among those the ray
        /// hits, or null. The squared-distance test comes first, because it is cheaper than
        /// intersectsRay. For example, maxDistance 10 gives 100, so an entity 12 units away (144)
        /// is skipped without a ray test.
        /// </summary>
        public PhysicalEntity selectionCast(Ray ray, float maxDistance)
        {
            float maxDistanceSq = maxDistance * maxDistance;

            float minimumDistance = float.MaxValue;
            PhysicalEntity physicalEntity = null;

            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
            {
                PhysicalEntity entity = mEntities[i] as PhysicalEntity;
                // Plants are left to plantCast, which searches only the Plant index.
                if (entity == null || !entity.isSelectable() || entity is Plant)
                    continue;

                {
                    float distanceToEntitySq = (entity.getPosition() - ray.origin).sqrMagnitude;
                    if (distanceToEntitySq >= maxDistanceSq)
                        continue;
                }

                if (!entity.intersectsRay(ray))
                    continue;

                {
                    // The ranking uses the distance from the ray origin to the entity's position,
                    // not to the point where the ray hits.
                    float distanceToEntity = Vector3.Distance(entity.getPosition(), ray.origin);

                    if (distanceToEntity < minimumDistance)
                    {
                        minimumDistance = distanceToEntity;
                        physicalEntity = entity;
                    }
                }
            }
            return physicalEntity;
        }

        /// <summary>
        /// Same search as selectionCast, limited to the Plant index. Returns null when there are no
        /// plants or none are hit.
        /// </summary>
        public PhysicalEntity plantCast(Ray ray, float maxDistance)
        {
            float maxDistanceSq = maxDistance * maxDistance;

            float minimumDistance = float.MaxValue;
            PhysicalEntity physicalEntity = null;

            // Null means no plant has been indexed yet.
            List<Entity> entities = getTypeEntities<Plant>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; ++i)
                {
                    PhysicalEntity entity = entities[i] as PhysicalEntity;
                    if (entity == null || !entity.isSelectable())
                        continue;

                    {
                        float distanceToEntitySq = (entity.getPosition() - ray.origin).sqrMagnitude;
                        if (distanceToEntitySq >= maxDistanceSq)
                            continue;
                    }

                    if (!entity.intersectsRay(ray))
                        continue;

                    {
                        float distanceToEntity = Vector3.Distance(entity.getPosition(), ray.origin);

                        if (distanceToEntity < minimumDistance)
                        {
                            minimumDistance = distanceToEntity;
                            physicalEntity = entity;
                        }
                    }
                }
            }
            return physicalEntity;
        }

        /// <summary>
        /// Collects every active physical entity whose centre, projected through the game camera,
        /// falls inside the screen rectangle and whose depth is below maxDistance. There is no
        /// nearest-first order; the result follows mEntities order.
        /// </summary>
        public List<PhysicalEntity> selectionCast(Rect screenRect, float maxDistance)
        {
            int entityCount = mEntities.Count;
            List<PhysicalEntity> physicalEntities = new List<PhysicalEntity>();
            for (int i = 0; i < entityCount; ++i)
            {
                PhysicalEntity entity = mEntities[i] as PhysicalEntity;
                if (entity == null || !entity.isActive())
                    continue;

                // WorldToScreenPoint returns pixels in x and y and the distance from the camera in
                // world units in z, which is why z is compared with maxDistance.
                Vector3 entityPosition = TransientSingleton<GameCamera>.CurrentInstance.getCameraComponent().WorldToScreenPoint(entity.getCenter());
                if (entityPosition.z >= maxDistance)
                    continue;

                if (!screenRect.Contains(new Vector2(entityPosition.x, entityPosition.y)))
                    continue;

                physicalEntities.Add(entity);
            }
            return physicalEntities;
        }

        /// <summary>
        /// With a positive step, updatable entities and missiles advance every step and the other
        /// entities tick on a 64-frame rotation. The destruction queue is processed even when
        /// timeStep is 0, so entities queued while paused still disappear.
        /// </summary>
        public void fixedUpdate(float timeStep, int frameIndex)
        {
            if (timeStep > 0)
            {
                // Both counts are read before the loops, so entities created during this step are
                // neither updated nor ticked until the next one.
                int entityCount = mEntities.Count;
                int updatableEntityCount = mEntitiesToUpdate.Count;

                mUpdateTimer.startSample();

                for (int i = 0; i < updatableEntityCount; ++i)
                    mEntitiesToUpdate[i].update(timeStep);

                mMissileManager.update(timeStep);

                mUpdateTimer.stopSample();

                mTickTimer.startSample();

                // Each entity ticks only when its index mod 64 equals frameIndex, so the tick gets
                // 64 steps' worth of time. For example, with a step of 0.02 the tick receives
                // 1.28, and entity 130 ticks when frameIndex is 2 (130 & 63 = 2).
                float frameTimeStep = timeStep * 64;
                for (int i = 0; i < entityCount; ++i)
                {
                    if ((i & 63) != frameIndex)
                        continue;

                    mEntities[i].tick(frameTimeStep);
                }

                mTickTimer.stopSample();

                // The cooldown only counts down while positive, so it can end slightly below zero.
                // findBestUnstoredResource treats anything at or below zero as ready.
                if (mState.FindUnstoredResourceCooldown > 0)
                    mState.FindUnstoredResourceCooldown -= timeStep;
            }

            if (mEntitiesPendingDestruction.Count > 0)
            {
                // Count is read again on every iteration, so entities queued by another entity's
                // end or destroy in this loop are handled in the same pass before Clear.
                for (int i = 0; i < mEntitiesPendingDestruction.Count; ++i)
                {
                    Entity entity = mEntitiesPendingDestruction[i];

                    // Removal from every index happens before end and destroy, so those calls run
                    // with the entity no longer findable through this manager.
                    removeEntity(entity);

                    entity.end();
                    entity.destroy();
                }

                mEntitiesPendingDestruction.Clear();
            }
        }

        /// <summary>
        /// Toggles mShouldShowMarkers when Ctrl and Shift are held and K is released. Reacting to
        /// KeyUp only keeps one press from toggling more than once.
        /// </summary>
        public void onGui()
        {
            if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.K 
                && Event.current.control && Event.current.shift)
            {
                mShouldShowMarkers = !mShouldShowMarkers;
            }
        }

        /// <summary>
        /// Forwards a year change to every entity. The count is read first, so entities created
        /// during the loop are skipped.
        /// </summary>
        public void yearTick()
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
                mEntities[i].yearTick();
        }

        /// <summary>
        /// Forwards the new and previous seasons to every entity in list order.
        /// </summary>
        public void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
                mEntities[i].onSeasonStart(season, previousSeason);
        }

        /// <summary>
        /// Mirror of addEntityToDictionaries. It finds the entity in the update, attribute and
        /// sub-category lists only if hasToUpdate, the attribute values and the sub-category still
        /// match what they were at registration.
        /// </summary>
        private void removeEntity(Entity entity)
        {
            // List.Remove is a linear search over all entities and shifts every later index down
            // by one, which changes their tick frame.
            mEntities.Remove(entity);
            mAllEntities.remove(entity);
            if (entity.hasToUpdate())
                mEntitiesToUpdate.Remove(entity);
            getTeamEntities(entity.getTeam()).remove(entity);

            Resource resource = entity as Resource;
            if (resource != null)
            {
                for (int i = 0; i < 9; ++i)
                {
                    if (resource.getResourceType().getAttribute((ResourceAttribute)i) > 0)
                        mAttributeResources[i].Remove(resource);
                }
                mCategoryResources[(int)resource.getResourceType().getSubCategory()].Remove(resource);
            }
        }

        /// <summary>
        /// Builds an AI rule list the first time a rule id is seen, through that being's
        /// createAiRules, and names it after the being's runtime class. Later beings with the same
        /// id get the cached list, even if their class differs from the first one.
        /// </summary>
        public AiRuleList getAiRules(Being being)
        {
            AiRuleList aiRuleList;
            if (!mAiRuleLists.TryGetValue(being.getAiRuleId(), out aiRuleList))
            {
                aiRuleList = new AiRuleList(being.GetType().Name);
                being.createAiRules(aiRuleList);
                mAiRuleLists.Add(being.getAiRuleId(), aiRuleList);
            }
            return aiRuleList;
        }

        /// <summary>
        /// Linear search by id. Returns null when no registered entity has that id, including after
        /// removal.
        /// </summary>
        public Entity findById(int id)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
            {
                Entity entity = mEntities[i];
                if (entity.getId() == id)
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive substring search on the entity type id or the entity name. For example,
        /// "ol" matches any entity whose type id or name contains "ol" in any casing. The result
        /// follows mEntities order.
        /// </summary>
        public List<Entity> findAllByPartialString(string str)
        {
            List<Entity> entities = new List<Entity>();

            str = str.ToLower();

            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
            {
                Entity entity = mEntities[i];

                string name = entity.getName();

                // The name is null-checked before lowering, because entities without a name give
                // null.
                if (entity.getEntityType().getId().ToLower().Contains(str)
                    || (name != null && entity.getName().ToLower().Contains(str)))
                    entities.Add(mEntities[i]);
            }

            return entities;
        }

        /// <summary>
        /// Returns entities of the same entity type, excluding the given one, that lie strictly
        /// within radius and pass isSimilar, sorted by distance from it. Every entry of the type
        /// list is cast to PhysicalEntity.
        /// </summary>
        public List<PhysicalEntity> findSameNearbyEntitities(PhysicalEntity entity, float radius)
        {
            List<PhysicalEntity> physicalEntities = new List<PhysicalEntity>();

            List<Entity> physicalEntitiesOfSameType = getTypeEntities(entity.getEntityType());
            if (physicalEntitiesOfSameType != null)
            {
                int count = physicalEntitiesOfSameType.Count;
                float radiusSq = radius * radius;
                for (int i = 0; i < count; ++i)
                {
                    PhysicalEntity nearEntity = (PhysicalEntity)physicalEntitiesOfSameType[i];
                    if (entity == nearEntity)
                        continue;

                    {
                        float sqrDistance = (entity.getPosition() - nearEntity.getPosition()).sqrMagnitude;
                        if (sqrDistance >= radiusSq)
                            continue;
                    }

                    if (entity.isSimilar(nearEntity))
                        physicalEntities.Add(nearEntity);
                }
            }

            // The sort runs even when nothing was found, which leaves an empty list unchanged.
            EntityComparer entityComparer = new EntityComparer(entity.getPosition());
            physicalEntities.Sort(entityComparer.distance);

            return physicalEntities;
        }

        public PhysicalEntity getRandomPhysicalEntity()
        {
            // Index drawn from RandomGenerator over the entity count. Returns null when the chosen
            // entity is not a PhysicalEntity.
            int index = Singleton<RandomGenerator>.Instance.range(0, mEntities.Count);
            return mEntities[index] as PhysicalEntity;
        }

        /// <summary>
        /// Returns the GameObject that groups all entities of one runtime class. It is created on
        /// first request, named after the class with an "s" appended, and parented under the
        /// "Entities" root.
        /// </summary>
        public GameObject getParentObject(Entity entity)
        {
            GameObject parentObject;
            if (!mParentObjects.TryGetValue(entity.GetType(), out parentObject))
            {
                parentObject = new GameObject();
                parentObject.name = entity.GetType().Name + "s";
                parentObject.transform.parent = mParentObject.transform;

                mParentObjects.Add(entity.GetType(), parentObject);
            }
            return parentObject;
        }

        public NavigationGraph getNavigationGraph()
        {
            return mNavigationGraph;
        }

        public MissileManager getMissileManager()
        {
            return mMissileManager;
        }

        /// <summary>
        /// Forwards a time-scale change to every entity in list order.
        /// </summary>
        public void onTimeScaleChanged(float timeScale)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
                mEntities[i].onTimeScaleChanged(timeScale);
        }

        /// <summary>
        /// Linear membership test. Entities queued for destruction still count until the next
        /// fixedUpdate.
        /// </summary>
        public bool contains(Entity entity)
        {
            return mEntities.Contains(entity);
        }

        /// <summary>
        /// Water-side placement check. Each test below rejects in turn, and the expensive node and
        /// bank lookups come last. On success, if a bank is found near the structure, rotation is
        /// set to the yaw of the bank normal at that point; otherwise rotation keeps the caller's
        /// value. blockedIndices collects the door anchors that would be blocked.
        /// </summary>
        public bool isValidWaterBuildableLocation(BuildableType buildableType, GameObject structureObject, List<int> blockedIndices, ref float rotation)
        {
            // The buildable type is cast explicitly, so a non-structure buildable throws here.
            Bounds bounds = Structure.getCellBounds(structureObject, (StructureType)buildableType, false);

            Bounds plantBounds = bounds;
            // Adding 0.5 to the extents grows the box by one unit on each axis, so plants near the
            // edge also reject the site.
            plantBounds.extents += Constants.Vector3One * 0.5f;
            if (intersectsPlant(plantBounds))
                return false;

            if (intersectsBlockedAiNodes(bounds))
                return false;

            // The bounds themselves grow by one unit of extent for the tree test and the earlier
            // box is not kept, which is why the plant and AI-node tests come before this line.
            bounds.extents += Constants.Vector3One;
            if (TransientSingleton<TerrainManager>.CurrentInstance.treeIntersection(bounds))
                return false;

            if (intersectsDoors(structureObject, blockedIndices))
                return false;

            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            NavigationNode thisNode = navigationGraph.getNode(structureObject.transform.position);
            // The node under the structure's origin must be active and flagged as shallow water.
            if (!thisNode.isActive() || !thisNode.hasAnyFlag(NodeFlags.ShallowWater))
                return false;

            NavigationNode waterNode = null;
            NavigationNode[] links = thisNode.getLinks();
            for(int i=0; i< links.Length; ++i)
            {
                // The first linked node flagged Water is enough. The search stops there.
                if (links[i].hasAnyFlag(NodeFlags.Water))
                {
                    waterNode = links[i];
                    break;
                }
            }

            if (waterNode == null)
                return false;

            BankRef bank = TransientSingleton<BankManager>.CurrentInstance.findNearest(structureObject.transform.position);
            if (bank != null)
            {
                Vector3 bankNormal = bank.getBank().getNormal(structureObject.transform.position);
                // LookRotation turns the bank normal into a rotation, and only its yaw is written
                // back, so the structure turns toward the bank normal about the vertical axis.
                rotation = Quaternion.LookRotation(bankNormal, Constants.Vector3Up).eulerAngles.y;
            }

            return true;
        }

        /// <summary>
        /// True as soon as one node linked to the given node has any of the flags.
        /// </summary>
        private bool hasFlaggedLink(NavigationNode node, NodeFlags flag)
        {
            foreach (NavigationNode link in node.getLinks())
            {
                if (link.hasAnyFlag(flag))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the flip state from the placed object itself and forwards to the main overload.
        /// </summary>
        public bool isValidBuildableLocation(BuildableType buildableType, GameObject structureObject, List<int> blockedIndices)
        {
            return isValidBuildableLocation(buildableType, structureObject, Structure.isFlipped(structureObject), blockedIndices);
        }

        /// <summary>
        /// Land placement check. Structure types use their cell bounds, and other buildables a
        /// 1×1×1 box at the object's position. The site must be at least 20 units from every
        /// terrain edge, its corners must stand at least 0.5 above water and differ by at most 1.5
        /// in height, and it must be clear of walls (gates excepted), plants, blocked nodes, trees,
        /// exclusion zones and doors.
        /// </summary>
        public bool isValidBuildableLocation(BuildableType buildableType, GameObject structureObject, bool flipped, List<int> blockedIndices)
        {
            Bounds bounds = new Bounds(structureObject.transform.position, Constants.Vector3One);
            StructureType structureType = buildableType as StructureType;
            if (structureType != null)
                bounds = Structure.getCellBounds(structureObject, structureType, flipped);

            float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();

            Vector3 center = bounds.center;
            float boundsMargin = 20;
            Vector3 terrainSize = TransientSingleton<TerrainManager>.CurrentInstance.getTerrainSize();
            // For example, on a terrain 1024 wide a centre x of 1010 exceeds 1004 and is rejected,
            // as is any x below 20.
            if (center.x < boundsMargin || center.z < boundsMargin ||
                center.x > terrainSize.x - boundsMargin  || center.z > terrainSize.z -  boundsMargin)
                return false;

            // The four XZ corners of the bounds. Their y values after GameUtil.floorPosition serve
            // as ground heights for the water and slope tests.
            Vector3 p10 = GameUtil.floorPosition(center + bounds.extents);
            Vector3 p00 = GameUtil.floorPosition(center - bounds.extents);
            Vector3 p11 = GameUtil.floorPosition(center + new Vector3(bounds.extents.x, 0, -bounds.extents.z));
            Vector3 p01 = GameUtil.floorPosition(center + new Vector3(-bounds.extents.x, 0, bounds.extents.z));
            float minHeight = Mathf.Min(Mathf.Min(p10.y, p00.y), Mathf.Min(p11.y, p01.y));
            float maxHeight = Mathf.Max(Mathf.Max(p10.y, p00.y), Mathf.Max(p11.y, p01.y));

            // For example, with water at 10 a lowest corner at 10.2 is below 10.5 and rejected.
            if (minHeight < waterHeight + 0.5f)
                return false;

            // For example, corners at 10.6, 11.0, 11.5 and 12.0 span 1.4 and pass, while a corner
            // at 12.2 would span 1.6 and fail.
            if (maxHeight - minHeight > 1.5f)
                return false;

            // Gates skip the wall test. Every other buildable is rejected when a wall's position
            // lies inside its bounds.
            if (!buildableType.hasAnyFlag(EntityFlags.Gate))
            {
                if (intersectsWall(bounds))
                    return false;
            }

            Bounds plantBounds = bounds;
            plantBounds.extents += Constants.Vector3One * 0.5f;
            if (intersectsPlant(plantBounds))
                return false;

            if (intersectsBlockedAiNodes(bounds))
                return false;

            Bounds treeBounds = bounds;
            treeBounds.extents += Constants.Vector3One;
            if (TransientSingleton<TerrainManager>.CurrentInstance.treeIntersection(treeBounds))
                return false;

            // Only the nearest structure carrying any of the exclusion flags is checked, measured
            // from the object's position rather than the bounds centre.
            EntityFlags exclusionFlags = buildableType.getExclusionFlags();
            if (exclusionFlags != EntityFlags.None)
            {
                Vector3 position = structureObject.transform.position;
                Structure structure = findNearestStructure(position, exclusionFlags);
                if (structure != null && Vector3.Distance(structure.getPosition(), position) < buildableType.getExclusionDistance())
                    return false;
            }

            // First this structure's own doors are checked for a blocked front, then the fronts of
            // existing doors are checked for falling inside the new bounds.
            if (intersectsDoors(structureObject, blockedIndices))
                return false;

            if (intersectsOtherDoors(bounds))
                return false;

            return true;
        }

        /// <summary>
        /// For every "DoorAnchor" child, the navigation node nearest to a point 2 units in front of
        /// the anchor is checked. An inactive node, or one flagged Structure, counts as blocked.
        /// The loop does not stop at the first hit, so blockedIndices receives every blocked anchor
        /// index. The list is appended to, not cleared.
        /// </summary>
        public bool intersectsDoors(GameObject structureObject, List<int> blockedIndices)
        {
            bool intersection = false;

            GameObject[] doorObjects = Util.getObjectsWithTextTag(structureObject, "DoorAnchor");
            if (doorObjects != null)
            {
                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                for (int i = 0; i < doorObjects.Length; ++i)
                {
                    GameObject doorObject = doorObjects[i];
                    // A point 2 units along the anchor's forward direction stands for the spot
                    // where a being would stand outside the door.
                    NavigationNode node = navigationGraph.findNearestAnyNode(doorObject.transform.position + doorObject.transform.forward * 2);
                    if (!node.isActive() || node.hasAnyFlag(NodeFlags.Structure))
                    {
                        blockedIndices.Add(i);
                        intersection = true;
                    }
                }
            }
            return intersection;
        }

        /// <summary>
        /// True when the node in front of any door of any existing structure falls inside the given
        /// bounds. Structures without a renderer object are skipped, because their anchors cannot
        /// be placed in the world.
        /// </summary>
        public bool intersectsOtherDoors(Bounds bounds)
        {
            List<Entity> structures = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; ++i)
                {
                    Structure structure = (Structure)structures[i];

                    // Anchors are read from model 0 of the structure's type, not from the placed
                    // instance.
                    GameObject[] doorAnchors = Util.getObjectsWithTextTag(structure.getStructureType().getModel(0), "DoorAnchor");
                    GameObject rendererObject = structure.getRendererObject();
                    if (rendererObject != null)
                    {
                        if (doorAnchors != null)
                        {
                            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                            for (int j = 0; j < doorAnchors.Length; ++j)
                            {
                                GameObject doorObject = doorAnchors[j];
                                // The anchor's position and forward on the type's model are
                                // treated as local to the placed structure's renderer and turned
                                // into world space.
                                Vector3 position = rendererObject.transform.TransformPoint(doorObject.transform.position);
                                Vector3 direction = rendererObject.transform.TransformDirection(doorObject.transform.forward);
                                NavigationNode node = navigationGraph.findNearestAnyNode(position + direction * 2);
                                Vector3 nodePosition = node.getPosition();
                                // The node's height is replaced with the bounds centre height, so
                                // only the horizontal position decides containment.
                                nodePosition.y = bounds.center.y;
                                if (bounds.Contains(nodePosition))
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any navigation node under the bounds is inactive or flagged Structure. The box
        /// is shrunk by 0.1 on every side so that nodes lying exactly on its border are not
        /// counted. Null nodes, such as grid positions outside the graph, are ignored.
        /// </summary>
        public bool intersectsBlockedAiNodes(Bounds bounds)
        {
            Vector3 min = bounds.center - bounds.extents + Vector3.one * 0.1f;
            Vector2i minIndex = mNavigationGraph.getNodeIndex(min);
            Vector3 max = bounds.center + bounds.extents - Vector3.one * 0.1f;
            Vector2i maxIndex = mNavigationGraph.getNodeIndex(max);

            // The outer loop runs over the x component of the node index and the inner over y, and
            // getNode takes them in that order, so the names y and x here are swapped relative to
            // the index fields.
            for(int y = minIndex.x; y <= maxIndex.x; ++y)
            {
                for (int x = minIndex.y; x <= maxIndex.y; ++x)
                {
                    NavigationNode node = mNavigationGraph.getNode(y, x);
                    if (node != null)
                    {
                        if (!node.isActive() || node.hasAnyFlag(NodeFlags.Structure))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the same node range as intersectsBlockedAiNodes and moves every node to
        /// GameUtil.floorPosition of its current position.
        /// </summary>
        public void snapNodesToTerrain(Bounds bounds)
        {
            Vector3 min = bounds.center - bounds.extents + Vector3.one * 0.1f;
            Vector2i minIndex = mNavigationGraph.getNodeIndex(min);
            Vector3 max = bounds.center + bounds.extents - Vector3.one * 0.1f;
            Vector2i maxIndex = mNavigationGraph.getNodeIndex(max);

            for (int y = minIndex.x; y <= maxIndex.x; ++y)
            {
                for (int x = minIndex.y; x <= maxIndex.y; ++x)
                {
                    NavigationNode node = mNavigationGraph.getNode(y, x);
                    node.setPosition(GameUtil.floorPosition(node.getPosition()));
                }
            }
        }

        /// <summary>
        /// A plant fits where the ground stands at least 0.5 above water, slopes no more than 20
        /// degrees from up, and a cube of the given size is clear of blocked nodes and other
        /// plants. A box two units larger in each dimension must also be clear of trees.
        /// </summary>
        public bool isValidPlantLocation(Vector3 position, float size)
        {
            float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();

            Vector3 normal;
            Vector3 floorPosition = GameUtil.floorPosition(position, out normal);
            float height = floorPosition.y;
            if (height < waterHeight + 0.5f)
                return false;

            // For example, ground tilted 25 degrees fails here, while 15 degrees passes.
            if (Vector3.Angle(normal, Constants.Vector3Up) > 20)
                return false;

            Bounds plantBounds = new Bounds(position, Constants.Vector3One * size);
            Bounds treeBounds = new Bounds(plantBounds.center, plantBounds.size + Constants.Vector3One * 2);

            if (intersectsBlockedAiNodes(plantBounds) || intersectsPlant(plantBounds)
               || TransientSingleton<TerrainManager>.CurrentInstance.treeIntersection(treeBounds))
                return false;

            return true;
        }

        /// <summary>
        /// Walls accept slopes up to 30 degrees and ground at water height with no margin, stricter
        /// about obstacles than plants. A unit cube must be clear of blocked nodes, plants, other
        /// walls and door fronts, and a cube of size 3 clear of trees.
        /// </summary>
        public bool isValidWallLocation(Vector3 position)
        {
            float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();

            Vector3 normal;
            Vector3 floorPosition = GameUtil.floorPosition(position, out normal);
            float height = floorPosition.y;
            if (Vector3.Angle(normal, Constants.Vector3Up) > 30)
                return false;

            if (height < waterHeight)
                return false;

            Bounds wallBounds = new Bounds(position, Constants.Vector3One);
            Bounds treeBounds = new Bounds(wallBounds.center, wallBounds.size + Constants.Vector3One * 2);

            if (intersectsBlockedAiNodes(wallBounds) || intersectsPlant(wallBounds)
                || intersectsWall(wallBounds) || TransientSingleton<TerrainManager>.CurrentInstance.treeIntersection(treeBounds)
                || intersectsOtherDoors(wallBounds))
                return false;

            return true;
        }

        /// <summary>
        /// Rejects the site if a mine already stands less than 1 unit away. Otherwise it takes the
        /// minable nearest to the object and accepts only a deposit whose resource type matches
        /// what the structure produces and which lies within 1 unit. On success the object snaps to
        /// the deposit's position and rotation and variant and deposit are filled. On failure the
        /// ref parameters keep their values.
        /// </summary>
        public bool isValidMineLocation(StructureType structureType, GameObject structureObject, ref int variant, ref GameObject deposit)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            for(int i=0; i< structures.Count;++i)
            {
                Structure structure = (Structure)structures[i];
                if (structure.hasAnyFlag(EntityFlags.Mine))
                {
                    if ((structure.getPosition() - structureObject.transform.position).magnitude < 1)
                        return false;
                }
            }
 
            MinableRef minable = TransientSingleton<TerrainManager>.CurrentInstance.findMinable(structureObject.transform.position);
            if (minable != null)
            {
                Minable m = minable.getMinable();
                if (m != null && m.isDeposit() && m.getResourceType() == structureType.getProducedResource().getResourceType())
                {
                    // Squared distance below 1 is the same as distance below 1.
                    if ((m.getPosition() - structureObject.transform.position).sqrMagnitude < 1)
                    {
                        structureObject.transform.position = m.getPosition();
                        structureObject.transform.rotation = m.getRotation();
                        variant = minable.getMinable().getVariantIndex();
                        deposit = minable.getMinable().getGameObject();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects positions more than 1 unit below water, then defers to the work area type's own
        /// test, then checks a box of WorkArea.BoundsSize for blocked nodes and plants.
        /// </summary>
        public bool isValidWorkAreaLocation(WorkAreaType workAreaType, Vector3 position, float radius)
        {
            float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();

            if (position.y < waterHeight - 1.0f)
                return false;

            if (!workAreaType.isValidLocation(position, radius))
                return false;

            Bounds plantBounds = new Bounds(position, WorkArea.BoundsSize);
            if (intersectsBlockedAiNodes(plantBounds) || intersectsPlant(plantBounds))
                return false;

            return true;
        }

        /// <summary>
        /// True when the cell bounds of any indexed plant overlap the box. Every plant is tested,
        /// which is linear in the plant count.
        /// </summary>
        private bool intersectsPlant(Bounds bounds)
        {
            List<Entity> entities = getTypeEntities<Plant>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    Plant plant = (Plant)entities[i];

                    if (plant.getCellBounds().Intersects(bounds))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only wall structures count, and only their position point is tested against the box. A
        /// wall whose centre lies outside the box does not intersect, even if its mesh reaches into
        /// it.
        /// </summary>
        private bool intersectsWall(Bounds bounds)
        {
            List<Entity> entities = getTypeEntities<Structure>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    Structure structure = entities[i] as Structure;
                    if (structure == null)
                        continue;

                    if (!structure.hasAnyFlag(EntityFlags.Wall))
                        continue;

                    if (bounds.Contains(structure.getPosition()))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan over all entities for an exact type match, including entities still queued
        /// for destruction.
        /// </summary>
        public bool anyOfEntityType(EntityType entityType)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; ++i)
            {
                Entity entity = mEntities[i];
                if (entity.getEntityType() == entityType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every listed requirement type must have at least one registered entity. A type with no
        /// requirements is always met.
        /// </summary>
        public bool areRequirementsMet(EntityType entityType)
        {
            int requirementCount = entityType.getRequirementCount();
            if (requirementCount > 0)
            {
                for (int i = 0; i < requirementCount; ++i)
                {
                    if (!anyOfEntityType(entityType.getRequirement(i)))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the task to the best candidate that can take it, where the score is distance minus
        /// bonuses: 25 for an adult, 50 for idle, 50 for full efficiency, 100 per tool attribute
        /// point, and 50 for already holding the priority resource. For example, an idle adult 80
        /// away scores 5 and beats a busy child 30 away. The winner is removed from candidates, so
        /// repeated calls with one list never assign one human twice.
        /// </summary>
        public void assignTask(Task task, TaskAvailability[] availableTools, List<Human> candidates)
        {
            float shortestDistance = float.MaxValue;
            Human closestCandidate = null;

            Vector3 taskPosition = task.getPosition();

            TaskAvailability availableMaterials = TaskAvailability.Unknown;
            ResourceAttribute sortAttribute = task.getAttribute();
            EntityAmounts requiredMaterials = task.getRequiredMaterials();

            ResourceType favouredResource = task.getPriorityResource();

            int candidateCount = candidates.Count;
            for (int i = 0; i < candidateCount; ++i)
            {
                Human human = candidates[i];

                // availableMaterials is passed by reference and starts as Unknown, so canAssign
                // can record a result for one candidate and the later candidates reuse it.
                if (task.canAssign(human, requiredMaterials, availableTools, ref availableMaterials, false))
                {
                    float distance = Vector3.Distance(human.getPosition(), taskPosition);
                    if (human.getAge() == Age.Adult)
                        distance -= 25;
                    if (human.isIdle())
                        distance -= 50;
                    if (human.getEfficiencyRatio() >= 1)
                        distance -= 50;
                    // ResourceAttribute.Count is the value meaning the task has no sort attribute,
                    // and then no tool bonus is applied.
                    if (sortAttribute != ResourceAttribute.Count)
                        distance -= human.getToolsAttribute(sortAttribute) * 100.0f;
                    if (favouredResource != null && human.containsAny(favouredResource))
                        distance -= 50;

                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        closestCandidate = human;
                    }
                }
            }

            if (closestCandidate != null)
            {
                closestCandidate.setTask(task);
                candidates.Remove(closestCandidate);
            }
        }

        /// <summary>
        /// Counts every player human in the team index, alive or dead.
        /// </summary>
        public int getResidentCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
                return humans.Count;
            return 0;
        }

        public int getPlantCount()
        {
            List<Entity> entities = getTeamEntities(Team.Player).getTypeEntities<Plant>();
            if (entities != null)
                return entities.Count;
            return 0;
        }

        public int getAliveResidentCount()
        {
            return getAliveHumanCount(Team.Player);
        }

        /// <summary>
        /// Pregnancies count against capacity. For example, 8 alive and 2 pregnant with a capacity
        /// of 10 gives false.
        /// </summary>
        public bool hasResidentCapacity()
        {
            return getAliveResidentCount() + getPregnantHumanCount() < getHumanCapacity();
        }

        /// <summary>
        /// Counts the living humans in the given team's index.
        /// </summary>
        public int getAliveHumanCount(Team team)
        { 
            List<Human> humans = getTeamEntities(team).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                int count = 0;
                for (int i = 0; i < humanCount; ++i)
                {
                    if (humans[i].isAlive())
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts player humans of the exact age and gender, without checking whether they are
        /// alive.
        /// </summary>
        public int getResidentCount(Gender gender, Age age)
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                int count = 0;
                for (int i = 0; i < humanCount; ++i)
                {
                    if (humans[i].getAge() == age && humans[i].getGender() == gender)
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Age values from Adult upward count, so the enum order is what decides who is adult.
        /// </summary>
        public int getAliveAdultResidentCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                int count = 0;
                for (int i = 0; i < humanCount; ++i)
                {
                    if (humans[i].getAge() >= Age.Adult && humans[i].isAlive())
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Same count as getAliveAdultResidentCount, applied to the Hostile team.
        /// </summary>
        public int getAliveRaiderCount()
        {
            List<Human> humans = getTeamEntities(Team.Hostile).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                int count = 0;
                for (int i = 0; i < humanCount; ++i)
                {
                    if (humans[i].getAge() >= Age.Adult && humans[i].isAlive())
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts pregnant player humans, without an alive check.
        /// </summary>
        public int getPregnantHumanCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                int count = 0;
                for (int i = 0; i < humanCount; ++i)
                {
                    if (humans[i].isPregnant())
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts resources in the attribute list whose attribute value equals amount exactly. For
        /// example, amount 2 does not count a resource with value 3.
        /// </summary>
        public int getResourceCount(ResourceAttribute attribute, int amount)
        {
            List<Resource> entities = getAttributeResources(attribute);

            int count = 0;
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; ++i)
                {
                    if (entities[i].getResourceType().getAttribute(attribute) == amount)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts living animals in the player team's index.
        /// </summary>
        public int getResidentAnimalCount()
        {
            List<Animal> animals = getTeamEntities(Team.Player).getAnimals();
            
            int count = 0;
            if (animals != null)
            {
                int animalCount = animals.Count;
                for (int i = 0; i < animalCount; ++i)
                {
                    if (animals[i].isAlive())
                        ++count;
                }
            }
            return count;
        }

        public int getShelteringAnimalCount()
        {
            List<Animal> animals = getTeamEntities(Team.Player).getAnimals();

            int count = 0;
            if (animals != null)
            {
                int animalCount = animals.Count;
                for (int i = 0; i < animalCount; ++i)
                {
                    Animal animal = animals[i];
                    // An animal counts only when alive, of a type that needs shelter, and without
                    // any attachment.
                    if (animal.isAlive() && animal.getAnimalType().requiresShelter() && animal.getAttachmentCount() == 0)
                        ++count;
                }
            }
            return count;
        }

        public int getEntityCount()
        {
            return mEntities.Count;
        }

        /// <summary>
        /// A tech counts as unlocked when at least one entity of that tech type is registered,
        /// which is what generateEntities produces through KnowledgeManager.unlockTech. A null tech
        /// throws here.
        /// </summary>
        public bool isTechUnlocked(TechType techType)
        {
            if (techType == null)
                throw new Exception("Tech can not be null");
            return getEntityCount(techType) > 0;
        }

        public bool isTechUnlocked(string techId)
        {
            // The id is resolved through EntityTypeManager with no null check of its own.
            return getEntityCount(TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(techId)) > 0;
        }

        public int getEntityCount(EntityType entityType)
        {
            List<Entity> entities = getTypeEntities(entityType);
            if (entities != null)
                return entities.Count;
            return 0;
        }

        /// <summary>
        /// The team's list for the type is filtered again by exact being type, and only living
        /// beings are counted.
        /// </summary>
        public int getAliveBeingCount(Team team, BeingType beingType)
        {
            int count = 0;
            List<Entity> entities = getTeamEntities(team).getTypeEntities(beingType);
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; ++i)
                {
                    Being being = (Being)entities[i];
                    if (being.isAlive() && being.getBeingType() == beingType)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Scans every animal of every team, matching the exact animal type.
        /// </summary>
        public int getAliveEntityCount(AnimalType animalType)
        {
            int count = 0;
            List<Animal> animals = mAllEntities.getAnimals();
            if (animals != null)
            {
                for (int i = 0; i < animals.Count; ++i)
                {
                    Animal animal = animals[i];
                    if (animal.isAlive() && animal.getAnimalType() == animalType)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts corpses of the exact animal type across all teams.
        /// </summary>
        public int getDeadAnimalCount(AnimalType animalType)
        {
            int count = 0;
            List<Animal> animals = mAllEntities.getAnimals();
            if (animals != null)
            {
                for (int i = 0; i < animals.Count; ++i)
                {
                    Animal animal = animals[i];
                    if (animal.isDead() && animal.getAnimalType() == animalType)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts regular structures of all teams whose production of the recipe is continuous.
        /// </summary>
        public int getContinuousRecipeCount(Recipe recipe)
        {
            List<Entity> structures = mAllEntities.getRegularStructures();
            int count = 0;
            if (structures != null)
            {
                int structureCount = structures.Count;
                for(int i=0; i< structureCount;++i)
                {
                    Structure structure = (Structure)structures[i];
                    if (structure.isProductionContinuous(recipe))
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts only the buildables of that type and team that are finished.
        /// </summary>
        public int getBuiltEntityCount(Team team, BuildableType buildableType)
        {
            int count = 0;
            List<Entity> entities = getTeamEntities(team).getTypeEntities(buildableType);
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    Buildable buildable = (Buildable)entities[i];
                    if (buildable.isBuilt())
                        ++count;
                }
            }
            return count;
        }

        public int getEntityCount(EntityType entityType, Team team)
        {
            List<Entity> entities = getTeamEntities(team).getTypeEntities(entityType);
            if (entities != null)
                return entities.Count;
            return 0;
        }

        /// <summary>
        /// Returns 0 for a sub-category that has never had a resource, because its list is still
        /// null.
        /// </summary>
        public int getSubCategoryCount(SubCategory category)
        {
            List<Resource> entities = mCategoryResources[(int)category];
            if (entities != null)
            {
                return entities.Count;
            }
            return 0;
        }

        public int getEntityCount<T>() where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
                return entities.Count;
            return 0;
        }

        public int getEntityCount<T>(Team team) where T : Entity
        {
            List<Entity> entities = getTeamEntities(team).getTypeEntities<T>();
            if (entities != null)
                return entities.Count;
            return 0;
        }

        public List<Entity> getEntities()
        {
            return mEntities;
        }

        public List<Human> getPlayerHumans()
        {
            return getTeamEntities(Team.Player).getHumans();
        }

        /// <summary>
        /// Index lookups below may return null when nothing of the kind has been registered, and
        /// the callers in this class check for that.
        /// </summary>
        public List<Entity> getTypeEntities<T>() where T : Entity
        {
            return mAllEntities.getTypeEntities<T>();
        }

        public List<Entity> getTypeEntities(Type type)
        {
            return mAllEntities.getTypeEntities(type);
        }

        public List<Entity> getTypeEntities(EntityType entityType)
        {
            return mAllEntities.getTypeEntities(entityType);
        }

        public List<Entity> getTypeEntities(Team team, EntityType entityType)
        {
            return getTeamEntities(team).getTypeEntities(entityType);
        }

        public List<Entity> getTypeEntities<T>(Team team) where T : Entity
        {
            return getTeamEntities(team).getTypeEntities<T>();
        }

        /// <summary>
        /// Null until the first resource is registered. After that, an empty list for attributes no
        /// resource has.
        /// </summary>
        public List<Resource> getAttributeResources(ResourceAttribute attribute)
        {
            return mAttributeResources[(int)attribute];
        }

        /// <summary>
        /// Counts the entities of class T that carry any of the flags.
        /// </summary>
        public int countEntitiesWithFlags<T>(EntityFlags flags) where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                int count = 0;
                for (int i = 0; i < entityCount; ++i)
                {
                    if (entities[i].hasAnyFlag(flags))
                        ++count;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts plants whose plant type uses the given terrain tree prototype index.
        /// </summary>
        public int countPlantsWithTreeIndex(int treePrototypeIndex)
        {
            List<Entity> entities = getTypeEntities<Plant>();
            int count = 0;
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; ++i)
                {
                    Plant plant = (Plant)entities[i];
                    if (plant.getPlantType().getTreePrototypeIndex() == treePrototypeIndex)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Creates the amounts at the entity's position and offers the resources to that entity as
        /// container.
        /// </summary>
        public void generateEntities(EntityAmounts resources, PhysicalEntity entity, GenerationFlags generationFlags = GenerationFlags.None)
        {
            generateEntities(resources, entity.getPosition(), entity, generationFlags);
        }

        /// <summary>
        /// Creates the amounts at a position with no container, so resources stay on the floor.
        /// </summary>
        public void generateEntities(EntityAmounts resources, Vector3 position, GenerationFlags generationFlags = GenerationFlags.None)
        {
            generateEntities(resources, position, null, generationFlags);
        }

        /// <summary>
        /// For each entry, repeats amount times. Resources are created and possibly stored in the
        /// container, animals are created on the floor with the optional adult and female settings,
        /// and tech types are unlocked without knowledge points. Any other type throws. When
        /// resources went into a human's transport, that transport's props are refreshed once after
        /// the whole batch rather than once per item.
        /// </summary>
        public void generateEntities(EntityAmounts entities, Vector3 position, PhysicalEntity containerEntity, GenerationFlags generationFlags = GenerationFlags.None)
        {
            int entryCount = entities.getEntryCount();
            Transport modifiedTransport = null;
            for (int i = 0; i < entryCount; ++i)
            {
                int amount = entities.getEntry(i).getAmount();
                for (int j = 0; j < amount; ++j)
                {
                    // The offset from rangeFlatVector(1) is built every iteration, but only the
                    // animal branch uses these parameters.
                    EntityParameters parameters = new EntityParameters(position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1));

                    EntityType entityType = entities.getEntry(i).getEntityType();
                    if (entityType is ResourceType)
                    {
                        // The resource branch passes its own offset, and generateResource adds a
                        // second offset on top of it.
                        generateResource((ResourceType)entityType, position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1), containerEntity, ref modifiedTransport);
                    }
                    else if (entityType is AnimalType)
                    {
                        if ((generationFlags & GenerationFlags.AdultAnimals) != 0)
                            parameters.setAge(Age.Adult);
                        if ((generationFlags & GenerationFlags.FemaleAnimals) != 0)
                            parameters.setGender(Gender.Female);
                        Animal animal = createEntityOnFloor<Animal>(entityType.getId(), parameters);
                        // Only player-team animals are reported to KnowledgeManager as new
                        // resident animals.
                        if (animal.getTeam() == Team.Player)
                            TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResidentAnimal(animal);
                    }
                    else if (entityType is TechType)
                    {
                        TransientSingleton<KnowledgeManager>.CurrentInstance.unlockTech((TechType)entityType, UnlockTechFlags.NoKnowledgePoints);
                    }
                    else
                    {
                        throw new Exception("Invalid product type: " + entityType.getName());
                    }
                }
            }

            if (modifiedTransport != null)
                modifiedTransport.updateProps();
        }

        /// <summary>
        /// Creates one resource on the floor and reports it as acquired. With a container, a
        /// resource not flagged VeryHeavy is stored in the human's current transport if it has
        /// resource space. Otherwise it goes into the container itself, if there is space and the
        /// heavy rule allows it. If neither takes it, it stays on the floor.
        /// </summary>
        private void generateResource(ResourceType resourceType, Vector3 position, PhysicalEntity containerEntity, ref Transport modifiedTransport)
        {
            EntityParameters parameters = new EntityParameters(position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1));
            Resource resource = createEntityOnFloor<Resource>(resourceType.getId(), parameters);
            TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(resource.getResourceType(), resource.getPosition(), 1);

            if (containerEntity != null && !resourceType.hasAnyFlag(EntityFlags.VeryHeavy))
            {
                bool hasBeenStored = false;

                Human human = containerEntity as Human;
                if (human != null)
                {
                    Transport transport = human.getCurrentTransport();
                    if (transport != null && transport.anySpaceLeft(SlotType.Resource))
                    {
                        // The transport is recorded so the caller refreshes its props once after
                        // all items are placed.
                        transport.storeItem(resource, SlotType.Count);
                        modifiedTransport = transport;
                        hasBeenStored = true;
                    }
                }

                if (!hasBeenStored && containerEntity.anySpaceLeft(SlotType.Resource))
                {
                    // True when the container is not a human, or is a human holding nothing heavy,
                    // so a human never takes a second heavy item.
                    bool humanCanCarryHeavy = !(containerEntity is Human) || !containerEntity.containsAny(EntityFlags.Heavy);
                    if (!resource.hasAnyFlag(EntityFlags.Heavy) || humanCanCarryHeavy)
                    {
                        // A container that already holds this resource type stores it in a
                        // Resource slot. Otherwise SlotType.Count is passed.
                        if (containerEntity.containsAny(resource.getResourceType()))
                            containerEntity.storeItem(resource, SlotType.Resource);
                        else
                            containerEntity.storeItem(resource, SlotType.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the caller's amounts one unit at a time, each time queuing for destruction the
        /// tradeable resource of the first entry's type nearest to the position. Throws when one
        /// cannot be found, leaving the amounts partly consumed.
        /// </summary>
        public void destroyTradedResources(EntityAmounts resources, Vector3 position)
        {
            while(resources.getEntryCount() > 0)
            {
                ResourceType resourceType = resources.getEntry(0).getResourceType();
                Resource resource = findNearestTradeableResource(position, resourceType);
                if (resource != null)
                {
                    resources.remove(resourceType, 1);
                    destroyPhysicalEntity(resource);
                }
                else
                {
                    throw new Exception("Could not find resource to destroy: " + resourceType);
                }
            }
        }

        /// <summary>
        /// True as soon as any entry's resource type has a free resource. The timer brackets the
        /// whole scan.
        /// </summary>
        public bool anyResourcesAvailable(EntityAmounts amounts)
        {
            mTimerAnyResourcesAvailable.start();

            bool any = false;
            int entryCount = amounts.getEntryCount();
            for (int i = 0; i < entryCount; ++i)
            {
                if (anyFreeResources(amounts.getEntry(i).getResourceType()))
                {
                    any = true;
                    break;
                }
            }

            mTimerAnyResourcesAvailable.stop();

            return any;
        }

        /// <summary>
        /// Returns the first entity of class T in index order that is not queued for destruction,
        /// or null.
        /// </summary>
        public T getFirstEntity<T>() where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    if (!mEntitiesPendingDestruction.Contains(entities[i]))
                        return (T)entities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Like the overload above, but the entity must also carry any of the flags.
        /// </summary>
        public T getFirstEntity<T>(EntityFlags flags) where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    if (entities[i].hasAnyFlag(flags) && !mEntitiesPendingDestruction.Contains(entities[i]))
                        return (T)entities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan over an entity type's list, cast to PhysicalEntity.
        /// </summary>
        public PhysicalEntity getFirstEntity(EntityType entityType)
        {
            List<Entity> entities = getTypeEntities(entityType);
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    if (!mEntitiesPendingDestruction.Contains(entities[i]))
                        return (PhysicalEntity)entities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// First idle animal of the type that is not queued for destruction.
        /// </summary>
        public Animal findRemovableAnimal(AnimalType animalType)
        {
            List<Entity> animals = getTypeEntities(animalType);
            for(int i=0; i< animals.Count; ++i)
            {
                Animal animal = (Animal)animals[i];
                if (!mEntitiesPendingDestruction.Contains(animal) && animal.isIdle())
                    return animal;
            }
            return null;
        }

        /// <summary>
        /// Sums prestige over every indexed structure of every team, whether built or not.
        /// </summary>
        public int countStructurePrestige()
        {
            List<Entity> structures = getTypeEntities<Structure>();
            int prestige = 0;
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    prestige += structure.getStructureType().getPrestige();
                }
            }
            return prestige;
        }

        #region Entity Search
        /// <summary>
        /// Each search below passes a candidate list, an origin and a predicate method group to
        /// EntitySearch. The optional parameter object is handed to the predicate unchanged.
        /// </summary>
        public T findNearestActive<T>(Vector3 position) where T : PhysicalEntity
        {
            return EntitySearch.findNearestPredicate<T>(getTypeEntities<T>(), position, isActive);
        }

        /// <summary>
        /// Restricted to beings that are active and alive.
        /// </summary>
        public T findNearestActiveAlive<T>(Vector3 position) where T : Being
        {
            return EntitySearch.findNearestPredicate<T>(getTypeEntities<T>(), position, isActiveAlive);
        }

        public T findNearestActiveAlive<T>(Team team, Vector3 position) where T : Being
        {
            return EntitySearch.findNearestPredicate<T>(getTeamEntities(team).getTypeEntities<T>(), position, isActiveAlive);
        }

        public T findNearestActive<T>(Vector3 position, PhysicalEntityType physicalEntityType) where T : PhysicalEntity
        {
            return EntitySearch.findNearestPredicate<T>(getTypeEntities(physicalEntityType), position, isActive);
        }

        /// <summary>
        /// excludeEntity reaches isActiveExcluding as its parameter, so that one entity is never
        /// returned.
        /// </summary>
        public T findNearestActive<T>(Vector3 position, PhysicalEntityType physicalEntityType, PhysicalEntity excludeEntity) where T : PhysicalEntity
        {
            return EntitySearch.findNearestPredicate<T>(getTypeEntities(physicalEntityType), position, isActiveExcluding, excludeEntity);
        }

        /// <summary>
        /// Uses the reachable variant, so the being must be able to get to the structure.
        /// </summary>
        public Structure findNearestEmergencyFoodSource(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isEmergencyFoodSource);
        }

        /// <summary>
        /// Two searches share minDistance and the current best. The raider search replaces the
        /// predator only with something nearer. A predator counts when alive and either attacking
        /// the settlement or targeting a resident; any living raider counts.
        /// </summary>
        public Being findNearestHumanThreat(Vector3 position)
        {
            float minDistance = float.MaxValue;
            Being being = null;
            being = (Being)EntitySearch.findNearestPredicate<Animal>(mAllEntities.getPredators(),
                            position, isHumanAnimalThreat, null,
                            being, ref minDistance);
            being = (Being)EntitySearch.findNearestPredicate<Raider>(getTypeEntities<Raider>(),
                position, isHumanHumanThreat, null,
                being, ref minDistance);
            return being;
        }

        /// <summary>
        /// The danger depends on the animal's nature. A domestic non-defender fears wild predators
        /// of other species, and a domestic defender fears nothing, so the result is null. A
        /// predator avoids active humans. Any other wild animal looks for predators of other
        /// species, dead animals of its own type and active humans, and the nearest of all three is
        /// returned.
        /// </summary>
        public PhysicalEntity findNearestCriticalDanger(Vector3 position, AnimalType animalType)
        {
            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;

            if (animalType.hasAnyFlag(EntityFlags.Domestic))
            {
                if (!animalType.hasAnyFlag(EntityFlags.Defender))
                {
                    nearestEntity = EntitySearch.findNearestPredicate<Animal>(
                        mAllEntities.getPredators(),
                        position, isDangerForDomestic, animalType,
                        nearestEntity, ref minDistance);
                }
            }
            else if (animalType.isPredator())
            {
                nearestEntity = EntitySearch.findNearestPredicate<Human>(getTypeEntities<Human>(),
                           position, isActive, null,
                           nearestEntity, ref minDistance);
            }
            else
            {
                nearestEntity = EntitySearch.findNearestPredicate<Animal>(
                        mAllEntities.getPredators(),
                        position, isDanger, animalType,
                        nearestEntity, ref minDistance);
                nearestEntity = EntitySearch.findNearestPredicate<Animal>(
                        mAllEntities.getTypeEntities(animalType),
                        position, isDead, animalType,
                        nearestEntity, ref minDistance);
                nearestEntity = EntitySearch.findNearestPredicate<Human>(
                        getTypeEntities<Human>(),
                        position, isActive, null,
                        nearestEntity, ref minDistance);
            }

            return nearestEntity;
        }

        /// <summary>
        /// Wild animals treat any regular structure or plant as a static danger, whichever is
        /// nearest. Domestic animals get null.
        /// </summary>
        public PhysicalEntity findNearestStaticDanger(Vector3 position, AnimalType animalType)
        {
            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;

            if (!animalType.hasAnyFlag(EntityFlags.Domestic))
            {
                nearestEntity = EntitySearch.findNearestPredicate<Structure>(
                    mAllEntities.getRegularStructures(),
                    position, isTrue, animalType,
                    nearestEntity, ref minDistance);
                nearestEntity = EntitySearch.findNearestPredicate<Plant>(
                    getTypeEntities<Plant>(),
                    position, isTrue, animalType,
                    nearestEntity, ref minDistance);
            }

            return nearestEntity;
        }

        /// <summary>
        /// Nearest active, living player human or player animal, whichever is closer.
        /// </summary>
        public Being findNearestRaiderAnimalTarget(Vector3 position)
        {
            float minDistance = float.MaxValue;
            Being being = null;
            being = (Being)EntitySearch.findNearestPredicate<Human>(getTeamEntities(Team.Player).getTypeEntities<Human>(),
                position, isActiveAlive, null,
                being, ref minDistance);
            being = (Being)EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Player).getTypeEntities<Animal>(),
                position, isActiveAlive, null,
                being, ref minDistance);
            return being;
        }

        public Structure findStructureToRecoverMorale(Human human)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), human, human.getPosition(), canRecoverMorale, human);
        }

        /// <summary>
        /// Nearest adult of the given animal type that is alive and has no followers.
        /// </summary>
        public Animal findClosestLoneAnimal(AnimalType animalType, Vector3 postion)
        {
            return EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), postion, isLoneAnimal, animalType);
        }

        /// <summary>
        /// The nearest easy prey is found first and then held to the radius. Because it is the
        /// nearest, a miss means every candidate lies outside the radius.
        /// </summary>
        public Being findHumanEasyPrey(Vector3 position, float radius)
        {
            Animal easyPrey = EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), position, isHumanEasyPrey);
            if (easyPrey != null && (easyPrey.getPosition() - position).magnitude < radius)
                return easyPrey;
            return null;
        }

        public Being findThreatForAnimal(Animal animal)
        {
            // Residents within 5 units of the animal, active and alive.
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), animal.getPosition(), isHumanThreat, animal);
        }

        /// <summary>
        /// Residents within 5 units are looked for first. Neutral predators of another being type
        /// within 5 units are tried only when no resident is found.
        /// </summary>
        public Being findThreatToYoung(Animal animal)
        {
            Being threat = EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), animal.getPosition(), isHumanThreatToYoung, animal);
            if (threat == null)
                threat = EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Neutral).getPredators(), animal.getPosition(), isThreatToYoung, animal);
            return threat;
        }

        public Resource findNearestFreeResource(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isFree);
        }

        public Resource findNearestTradeableResource(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isTradeable, resourceType);
        }

        /// <summary>
        /// Searches every resource type carrying the flags, threading the best match and its
        /// distance through each call so the overall nearest reachable free resource wins.
        /// </summary>
        public Resource findNearestFreeResource(Being being, EntityFlags entityFlags)
        {
            List<EntityType> resourceEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(entityFlags);
            int entityTypeCount = resourceEntityTypes.Count;

            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;
            for (int i = 0; i < entityTypeCount; ++i)
            {
                nearestEntity = EntitySearch.findNearestReachablePredicate<Resource>(getTypeEntities(resourceEntityTypes[i]), being, being.getPosition(), isFree, null, nearestEntity, ref minDistance);
            }

            return (Resource)nearestEntity;
        }

        /// <summary>
        /// A megalith is ready when it is flagged VeryHeavy and has a parent.
        /// </summary>
        public Resource findNearestReadyMegalith(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isReadyMegalith);
        }

        public Resource findNearestFreeResource(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isFreeOfType, resourceType);
        }

        /// <summary>
        /// excludedSpecies keeps a corpse of the searcher's own species from being chosen.
        /// </summary>
        public Animal findNearestEdibleAnimal(Vector3 position, AnimalType excludedSpecies)
        {
            return EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), position, isEdible, excludedSpecies);
        }

        /// <summary>
        /// The transport searches below all scan only the player team's transports and test
        /// reachability for the given being.
        /// </summary>
        public Transport findNearestFreeTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isFreeTransport);
        }

        public Transport findNearestFreeLoadedTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isFreeLoadedTransport);
        }

        public Transport findNearestFreeTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isFreeTransport);
        }

        public Transport findNearestEmptyTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isEmptyTransport);
        }

        public Transport findNearestUnpoweredTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isUnpoweredTransport);
        }

        public Transport findNearestUnpoweredTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isUnpoweredTransport);
        }

        public Resident findNearestToollessResident(Vector3 position, ResourceType toolType)
        {
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isToolless, toolType);
        }

        public Resident findNearestUnclothedResident(Vector3 position, ResourceType toolType)
        {
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isUnclothed, toolType);
        }

        public Structure findNearestFueledFireplace(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isFueledFireplace);
        }

        public Structure findNearestAvailableShelter(Being being, EntityType entityType)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isAvailableShelter, entityType);
        }

        public Structure findBestAvailableWatchtower(Vector3 position, EntityType entityType)
        {
            // Picks by score rather than distance. getAvailableWatchtowerScore favours towers with
            // more free places.
            return EntitySearch.findBestPredicate<Structure>(mAllEntities.getRegularStructures(), position, getAvailableWatchtowerScore, entityType);
        }

        public Structure findNearestGate(Vector3 position)
        {
            // Only operational gate structures are candidates.
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isGate);
        }

        public Structure findNearestAvailableRestplace(Being being, EntityType entityType)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isAvailableRestplace, entityType);
        }

        public Structure findNearestStorageStructure(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isStorageStructure);
        }

        public Structure findNearestRegularStructure(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isTrue);
        }

        /// <summary>
        /// Searches the lists of every structure type flagged with the flags, sharing the current
        /// best and its distance across types. isTrue means unbuilt or non-operational structures
        /// also qualify.
        /// </summary>
        public Structure findNearestStructure(Vector3 position, EntityFlags flags)
        {
            List<EntityType> structureTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int structureCount = structureTypes.Count;

            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;
            for (int i = 0; i < structureCount; ++i)
            {
                nearestEntity = EntitySearch.findNearestPredicate<Structure>(getTypeEntities(structureTypes[i]), position, isTrue, null, nearestEntity, ref minDistance);
            }

            return (Structure)nearestEntity;
        }

        /// <summary>
        /// Same as findNearestStructure but only operational structures qualify.
        /// </summary>
        public Structure findNearestOperationalStructure(Vector3 position, EntityFlags flags)
        {
            List<EntityType> structureTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int structureCount = structureTypes.Count;

            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;
            for (int i = 0; i < structureCount; ++i)
            {
                nearestEntity = EntitySearch.findNearestPredicate<Structure>(getTypeEntities(structureTypes[i]), position, isOperational, null, nearestEntity, ref minDistance);
            }

            return (Structure)nearestEntity;
        }

        public Structure findNearestRegularStructure(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isTrue);
        }

        public Structure findNearestRegularStructure(Being being, EntityFlags flags)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isStructureWithFlags, flags);
        }

        public Structure findNearestRegularOperationalStructure(Being being, EntityFlags flags)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isOperationalStructureWithFlags, flags);
        }

        public Structure findNearestOccupiedWatchtower(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isOccupiedWatchtower);
        }

        public Structure findNearestStorageWithDrinkableResource(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), containsDrinkableResource);
        }

        public Resource findNearestStoredAnimalResource(Vector3 position, EntityFlags flags)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isStoredAnimalResource, flags);
        }

        /// <summary>
        /// The query is lowered once, and isNamed compares it with the lowered type id, name or
        /// class name for equality.
        /// </summary>
        public PhysicalEntity findNearestNamed(Vector3 position, string str)
        {
            return EntitySearch.findNearestPredicate<PhysicalEntity>(mEntities, position, isNamed, str.ToLower());
        }

        /// <summary>
        /// Prefix match on the same three strings.
        /// </summary>
        public PhysicalEntity findNearestPartiallyNamed(Vector3 position, string str)
        {
            return EntitySearch.findNearestPredicate<PhysicalEntity>(mEntities, position, isPartialNamed, str.ToLower());
        }

        /// <summary>
        /// Player animals within radius are preferred. Only when none is found does it fall back to
        /// the nearest living, active human of any team within radius.
        /// </summary>
        public Being findThunderTarget(Vector3 position, float radius)
        {
            Being target = null;
            Animal animal = EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Player).getTypeEntities<Animal>(), position, isThunderTargetAnimal);
            if (animal != null && (animal.getPosition() - position).magnitude < radius)
                target = animal;
            if (target == null)
            {
                Human human = EntitySearch.findNearestPredicate<Human>(getTypeEntities<Human>(), position, isThunderTargetHuman);
                if (human != null && (human.getPosition() - position).magnitude < radius)
                    target = human;
            }
            return target;
        }

        /// <summary>
        /// Accepts every candidate. It has two overloads, one for Entity and one for
        /// PhysicalEntity, so it can match different predicate signatures.
        /// </summary>
        private bool isTrue(Entity entity, object parameter)
        {
            return true;
        }

        /// <summary>
        /// A fireplace that is also a rest place must have an empty human slot. Every fireplace
        /// must be operational and hold fuel.
        /// </summary>
        private bool isFueledFireplace(Structure structure, object parameter)
        {
            StructureType structureType = structure.getStructureType();
            if (structureType.hasAnyFlag(EntityFlags.Fireplace))
            {
                if (structure.hasAnyFlag(EntityFlags.Restplace))
                {
                    if (!structure.anyEmptySlots(SlotType.Human))
                        return false;
                }

                return structure.isOperational() && structure.hasAnyFuel();
            }

            return false;
        }


        private bool isThunderTargetAnimal(Animal animal, object parameter)
        {
            if (animal.isActive() && animal.isAlive())
                return true;

            return false;
        }

        private bool isThunderTargetHuman(Human human, object parameter)
        {
            if (human.isActive() && human.isAlive())
                return true;
            return false;
        }

        /// <summary>
        /// The parameter is the resource type the storage must have room for.
        /// </summary>
        private bool isAvailableStorage(Structure structure, object parameter)
        {
            PhysicalEntityType resourceType = (PhysicalEntityType)parameter;
            if (structure.hasAnyFlag(EntityFlags.Storage))
            {
                if (structure.isOperational() && structure.hasResourceSpace(resourceType))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the producer with the parameter by reference.
        /// </summary>
        private bool isUnbuilt(Transport transport, object parameter)
        {
            return !transport.isBuilt() && transport.getProducerStructure() == parameter;
        }

        private bool isAvailableShelter(Structure structure, object parameter)
        {
            PhysicalEntityType physicalEntityType = (PhysicalEntityType)parameter;
            if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Shelter) && structure.canStoreEntity(physicalEntityType))
                return true;

            return false;
        }

        private bool isGate(Structure structure, object parameter)
        {
            if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Gate))
                return true;

            return false;
        }

        private bool isAvailableRestplace(Structure structure, object parameter)
        {
            PhysicalEntityType physicalEntityType = (PhysicalEntityType)parameter;
            if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Restplace) && structure.canStoreEntity(physicalEntityType))
                return true;

            return false;
        }

        private bool isStorageStructure(Structure structure, object parameter)
        {
            if (structure.hasAnyFlag(EntityFlags.Storage) && structure.isOperational())
                return true;

            return false;
        }

        /// <summary>
        /// Entities that are not structures are rejected instead of causing a cast failure.
        /// </summary>
        private bool isStructureWithFlags(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null && structure.hasAnyFlag((EntityFlags)parameter))
                return true;
            return false;
        }

        private bool isOperational(Structure entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null && structure.isOperational())
                return true;
            return false;
        }

        private bool isOperationalStructureWithFlags(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                if (structure.isOperational() && structure.hasAnyFlag((EntityFlags)parameter))
                    return true;
            }

            return false;
        }

        private bool isOccupiedWatchtower(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                if (structure.hasAnyFlag(EntityFlags.Watchtower) && structure.containsAny<HumanType>())
                {
                    return true;
                }
            }

            return false;
        }

        private bool isTrue(PhysicalEntity entity, object parameter)
        {
            return true;
        }

        private bool isActive(PhysicalEntity entity, object parameter)
        {
            return entity.isActive();
        }

        /// <summary>
        /// Within 5 units, compared squared against 25, of the animal passed as parameter.
        /// </summary>
        private bool isHumanThreat(Human human, object parameter)
        {
            Being animal = (Being)parameter;
            return human.isActive() && human.isAlive() && (human.getPosition() - animal.getPosition()).sqrMagnitude < (5 * 5);
        }

        /// <summary>
        /// A threat is an active, living predator within 5 units whose being type differs from the
        /// young animal's.
        /// </summary>
        private bool isThreatToYoung(Animal animal, object parameter)
        {
            Being being = (Being)parameter;
            if (animal.isActive() && (animal.getPosition() - being.getPosition()).sqrMagnitude < (5 * 5) && animal.isAlive())
            {
                return animal.getAnimalType().isPredator() && (animal.getBeingType() != being.getBeingType());
            }
            return false;
        }

        /// <summary>
        /// Living, active humans within 5 units of the animal count as a threat.
        /// </summary>
        private bool isHumanThreatToYoung(Human human, object parameter)
        {
            if (human.isAlive() && human.isActive())
            {
                Being animal = (Being)parameter;
                return (human.getPosition() - animal.getPosition()).sqrMagnitude < (5 * 5);
            }
            return false;
        }

        private bool isFree(Resource resource, object parameter)
        {
            return resource.isFree();
        }

        /// <summary>
        /// Free resources carrying any of the flags given as parameter.
        /// </summary>
        private bool isFreeWithFlags(Resource resource, object parameter)
        {
            return resource.hasAnyFlag((EntityFlags)parameter) && resource.isFree();
        }

        private bool isReadyMegalith(Resource resource, object parameter)
        {
            // A resource counts as a ready megalith when it is flagged VeryHeavy and has a parent,
            // with no free check.
            return resource.hasAnyFlag(EntityFlags.VeryHeavy) && resource.getParent() != null;
        }

        /// <summary>
        /// The resource type is compared with the parameter by reference.
        /// </summary>
        private bool isFreeOfType(Resource resource, object parameter)
        {
            return resource.isFree() && resource.getResourceType() == parameter;
        }

        private bool isTradeable(Resource resource, object parameter)
        {
            return resource.isTradeable() && resource.getResourceType() == parameter;
        }

        private bool isActiveExcluding(PhysicalEntity entity, object excludedEntity)
        {
            return entity.isActive() && entity != excludedEntity;
        }

        /// <summary>
        /// The parameter is ignored. An animal is a threat when alive and either flagged as
        /// attacking the settlement or targeting a resident.
        /// </summary>
        private bool isHumanAnimalThreat(Animal animal, object entityType)
        {
            if (animal.isAlive() && (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement) || animal.getTargetEntity() is Resident))
                return true;

            return false;
        }

        private bool isEmergencyFoodSource(Structure structure, object entityType)
        {
            if (structure.hasAnyFlag(EntityFlags.EmergencyFoodSource) && structure.anyReadyRecipes())
                return true;

            return false;
        }

        private bool isHumanHumanThreat(Human human, object unused)
        {
            return human.isAlive();
        }

        private bool isActiveAlive(Being being, object parameter)
        {
            return being.isActive() && being.isAlive();
        }

        /// <summary>
        /// Like isDanger, but predators flagged Domestic are not counted.
        /// </summary>
        private bool isDangerForDomestic(Animal animal, object excludedSpecies)
        {
            return animal.isAlive() && animal.getAnimalType().isPredator()
                && animal.getAnimalType() != (AnimalType)excludedSpecies
                && !animal.hasAnyFlag(EntityFlags.Domestic);
        }
        private bool isDanger(Animal animal, object excludedSpecies)
        {
            return animal.isAlive() && animal.getAnimalType().isPredator()
                && animal.getAnimalType() != (AnimalType)excludedSpecies;
        }
        private bool isDead(Animal animal, object parameter)
        {
            return !animal.isAlive();
        }

        private bool isEdible(Being being, object excludedSpecies)
        {
            // A corpse is edible when active, not of the excluded species, not decaying and still
            // holding extractable resources.
            return being.isActive() && being.isDead() && being.getBeingType() != (BeingType)excludedSpecies && !being.isDecaying() && being.hasExtractableResources();
        }

        /// <summary>
        /// A candidate must not be dead, must have a free tool slot, and must not already carry an
        /// item of that tool type.
        /// </summary>
        private bool isToolless(Human human, object toolType)
        {
            return !human.isDead() && human.anySpaceLeft(SlotType.Tool) && human.findItem((ResourceType)toolType) == null;
        }

        /// <summary>
        /// Player transports that are not VeryHeavy, are free and already carry resources.
        /// isEmptyTransport below is the same test with the carrying condition reversed.
        /// </summary>
        private bool isFreeLoadedTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree() && transport.isCarrying(SlotType.Resource);
        }

        private bool isFreeTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree();
        }

        private bool isEmptyTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree() && !transport.isCarrying(SlotType.Resource);
        }

        private bool isUnpoweredTransport(Transport transport, object toolType)
        {
            return transport.isUnpowered();
        }

        /// <summary>
        /// A candidate must not be dead, must have a free clothing slot, and must not already carry
        /// that clothing type.
        /// </summary>
        private bool isUnclothed(Human human, object resourceType)
        {
            return !human.isDead() && human.anySpaceLeft(SlotType.Clothing) && human.findItem((ResourceType)resourceType) == null;
        }

        /// <summary>
        /// Living non-predators that share the hunter's environment type and are not of the
        /// hunter's own species.
        /// </summary>
        private bool isHuntable(Animal animal, object hunterSpecies)
        {
            AnimalType animalType = animal.getAnimalType();
            AnimalType species = (AnimalType)hunterSpecies;
            return animalType.getEnvironmentType() == species.getEnvironmentType()
                && !animalType.isPredator()
                && animal.isAlive()
                && animalType != species;
        }

        /// <summary>
        /// The structure must have no targeters, be operational and restore morale, and the human
        /// must be able to recover morale on its type.
        /// </summary>
        private bool canRecoverMorale(Structure structure, object humanTargeter)
        {
            StructureType structureType = structure.getStructureType();
            Human human = (Human)humanTargeter;
            return structure.getTargeterCount() == 0 &&
                structure.isOperational() &&
                structureType.getMoraleRestore() > 0 &&
                human.canRecoverMoraleOnStructure(structureType);
        }
        private bool isLoneAnimal(Animal animal, object parameter)
        {
            return animal.getAge() >= Age.Adult && animal.getAnimalType() == parameter && animal.isAlive() && animal.getFollowerCount() == 0;
        }
        /// <summary>
        /// Flying animals are never easy prey. Otherwise the animal must be alive, not domestic,
        /// and at danger level VeryLow or below.
        /// </summary>
        private bool isHumanEasyPrey(Animal animal, object parameter)
        {
            AnimalType animalType = animal.getAnimalType();
            if (animal.getEnvironmentType() == EnvironmentType.Air)
                return false;
            return animal.getDangerLevel() <= DangerLevel.VeryLow && animal.isAlive() && !animalType.hasAnyFlag(EntityFlags.Domestic);
        }
        private bool isAlive(Human human, object parameter)
        {
            return human.isAlive();
        }

        private bool containsDrinkableResource(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null && structure.hasAnyFlag(EntityFlags.Storage))
            {
                return structure.findItem(EntityFlags.Drink) != null;
            }
            return false;
        }

        /// <summary>
        /// A resource flagged with any of the flags, lying in a slot that holds more than one item,
        /// whose parent is a storage structure, and which is free.
        /// </summary>
        private bool isStoredAnimalResource(Resource resource, object parameter)
        {
            EntityFlags flags = (EntityFlags)parameter;
            if (!resource.hasAnyFlag(flags))
                return false;

            Slot container = resource.getContainer();
            if (container == null)
                return false;

            if (container.getAmount() <= 1)
                return false;

            Structure parentStructure = container.getParent() as Structure;
            if (parentStructure == null || !parentStructure.hasAnyFlag(EntityFlags.Storage))
                return false;

            return resource.isFree();
        }

        /// <summary>
        /// The parameter is the attribute, which is passed to hasTool with true.
        /// </summary>
        private bool containsTool(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                ResourceAttribute attribute = (ResourceAttribute)parameter;
                if (structure.hasTool(attribute, true))
                    return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Notifies every animal and every human whose own combat distance reaches the attacker's
        /// position. Squared distances are compared with the squared combat distance.
        /// </summary>
        public void onViolence(PhysicalEntity attacker, PhysicalEntity attacked)
        {
            int animalCount = getEntityCount<Animal>();
            List<Entity> animals = getTypeEntities<Animal>();
            for (int i = 0; i < animalCount; ++i)
            {
                Animal animal = (Animal)animals[i];
                float combatDistance = animal.getCombatDistance();
                if ((animal.getPosition() - attacker.getPosition()).sqrMagnitude < combatDistance * combatDistance)
                    animal.onViolenceNear(attacker, attacked);
            }

            int humanCount = getEntityCount<Human>();
            List<Entity> humans = getTypeEntities<Human>();
            for (int i = 0; i < humanCount; ++i)
            {
                Human human = (Human)humans[i];
                float combatDistance = human.getCombatDistance();
                if ((human.getPosition() - attacker.getPosition()).sqrMagnitude < combatDistance * combatDistance)
                    human.onViolenceNear(attacker, attacked);
            }
        }

        /// <summary>
        /// Public so other code can use it as an EntitySearch predicate. The parameter must already
        /// be lowercase, as findNearestNamed ensures.
        /// </summary>
        public bool isNamed(Entity entity, object parameter)
        {
            string str = (string)parameter;
            return entity.getEntityType().getId().ToLower() == str
                || (entity.getName() != null && entity.getName().ToLower() == str)
                || entity.GetType().Name.ToLower() == str;
        }

        /// <summary>
        /// Prefix version of isNamed, with the same lowercase requirement on the parameter.
        /// </summary>
        public bool isPartialNamed(Entity entity, object parameter)
        {
            string str = (string)parameter;
            return entity.getEntityType().getId().ToLower().StartsWith(str)
                || (entity.getName() != null && entity.getName().ToLower().StartsWith(str))
                || entity.GetType().Name.ToLower().StartsWith(str);
        }

        /// <summary>
        /// True when any operational storage structure has room for the type.
        /// </summary>
        public bool anyStorage(ResourceType resourceType)
        {
            return anyPredicate<Structure>(isAvailableStorage, resourceType);
        }

        /// <summary>
        /// True when any Transport is unbuilt and was produced by the given structure.
        /// </summary>
        public bool anyUnbuilt(TransportType transportType, Structure structure)
        {
            return anyPredicate<Transport>(isUnbuilt, structure);
        }

        /// <summary>
        /// True when any operational storage structure has an empty resource slot.
        /// </summary>
        public bool anyStorageSlots()
        {
            return anyPredicate<Structure>(structureHasEmptySlots, null);
        }

        /// <summary>
        /// True when any resource in the attribute list is free. A null list means no resources
        /// exist yet.
        /// </summary>
        public bool anyFreeResourcesWithAttibute(ResourceAttribute attribute)
        {
            List<Resource> resources = getAttributeResources(attribute);
            if (resources != null)
            {
                int resourceCount = resources.Count;
                for(int i=0; i< resourceCount; ++i)
                {
                    if (resources[i].isFree())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts resources with the attribute whether or not they are free.
        /// </summary>
        public bool anyResourcesWithAttibute(ResourceAttribute attribute)
        {
            List<Resource> resources = getAttributeResources(attribute);
            if (resources != null && resources.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// True when any resource of the type is free.
        /// </summary>
        public bool anyFreeResources(ResourceType resourceType)
        {
            List<Entity> resources = getTypeEntities(resourceType);
            if (resources != null)
            {
                int resourceCount = resources.Count;
                for (int i = 0; i < resourceCount; ++i)
                {
                    Resource resource = (Resource)resources[i];
                    if (resource.isFree())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Casts every entity of the T index to T and returns true at the first predicate match.
        /// </summary>
        private bool anyPredicate<T>(EntityPredicate<T> predicate, object parameter) where T : PhysicalEntity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; ++i)
                {
                    T entity = (T)entities[i];
                    if (predicate(entity, parameter))
                        return true;
                }
            }
            return false;
        }

        private bool structureHasEmptySlots(Structure structure, object parameter)
        {
            if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Storage))
            {
                if (structure.anyEmptySlots(SlotType.Resource))
                    return true;
            }
            return false;
        }

        #region Entity score predicates
        /// <summary>
        /// Score callbacks below act as costs: a distance plus penalties, minus bonuses for
        /// qualities that make a candidate more attractive. The lowest cost wins, the same
        /// convention findBestOutfit applies by hand.
        /// </summary>
        public Raider findBestRaiderToAttack(Being being, float maxDistance)
        {
            return EntitySearch.findBestReachablePredicate<Raider>(getTypeEntities<Raider>(), being, getRaiderToAttackScore, maxDistance);
        }

        public Structure findBestStorage(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findBestPredicate<Structure>(mAllEntities.getRegularStructures(), position, getStorageScore, resourceType);
        }

        public Structure findBestStorage(Being being, ResourceType resourceType)
        {
            return EntitySearch.findBestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, getStorageScore, resourceType);
        }

        /// <summary>
        /// Counts the places left for the primitive human type, subtracting one per resident
        /// already targeting the tower, and rejects full towers. For example, 3 places with 1
        /// resident heading there leaves 2, and a tower 60 away scores 60 − 50 = 10.
        /// </summary>
        private bool getAvailableWatchtowerScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            if (!structure.hasAnyFlag(EntityFlags.Watchtower))
                return false;

            if (!structure.isOperational())
                return false;

            int availableSpace = structure.getSpaceLeft(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPrimitiveHumanType());

            int count = structure.getTargeterCount();
            for(int i=0;i<count;++i)
            {
                Being being = structure.getTargeter(i);
                if (being is Resident)
                {
                    --availableSpace;
                    continue;
                }
            }

            if (availableSpace <= 0)
                return false;

            score = Vector3.Distance(structure.getPosition(), position);
            score -= availableSpace * 25;

            return true;
        }

        /// <summary>
        /// Starts from distance, subtracts 50 when a slot of this type is partly filled, 5 per
        /// empty slot across five slot types (at most 100), and 200 when the first slot is a
        /// specialised type. For example, 40 away with four empty resource slots and a Food first
        /// slot scores 40 − 20 − 200 = −180.
        /// </summary>
        private bool getStorageScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            ResourceType resourceType = (ResourceType)parameter;
            if (isAvailableStorage(structure, resourceType))
            {
                score = Vector3.Distance(structure.getPosition(), position);
                if (structure.containsUnfilledSlots(resourceType))
                    score -= 50;

                float emptySlots = 0;
                emptySlots += structure.countEmptySlots(SlotType.Resource) * 5;
                emptySlots += structure.countEmptySlots(SlotType.Food) * 5;
                emptySlots += structure.countEmptySlots(SlotType.Wood) * 5;
                emptySlots += structure.countEmptySlots(SlotType.Rock) * 5;
                emptySlots += structure.countEmptySlots(SlotType.SingleResource) * 5;

                score -= Mathf.Clamp(emptySlots, 0, 100);

                switch(structure.getSlot(0).getSlotType())
                {
                    case SlotType.SingleResource:
                    case SlotType.Food:
                    case SlotType.Wood:
                    case SlotType.Rock:
                        score -= 200;
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Living raiders within the radius with fewer than 6 attackers, scored by distance plus 10
        /// per attacker.
        /// </summary>
        private bool getRaiderToAttackScore(Raider raider, Vector3 position, object parameter, ref float score)
        {
            if (!raider.isAlive())
                return false;

            float radius = (float)parameter;
            float distance = Vector3.Distance(raider.getPosition(), position);
            if (distance < radius && raider.getTargeterCount() < 6)
            {
                score = Vector3.Distance(raider.getPosition(), position);
                score += raider.getTargeterCount() * 10;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Free clothing from the primary attribute's list whose warmth does not exceed maxWarmth.
        /// Cost is distance minus 200 per primary point and 100 per secondary point, where
        /// secondary is skipped when Count. Reachability is checked only for a candidate that would
        /// beat the current best. For example, 30 away with primary 2 and secondary 1 scores 30 −
        /// 400 − 100 = −470.
        /// </summary>
        public Resource findBestOutfit(Being being, ResourceAttribute attribute, ResourceAttribute secondaryAttribute, int maxWarmth)
        {
            float maxScore = float.MaxValue;
            Resource bestOutfit = null;

            List<Resource> resources = getAttributeResources(attribute);
            int resourceCount = resources.Count;
            for (int i = 0; i < resourceCount; ++i)
            {
                Resource resource = resources[i];
                if (!resource.hasAnyFlag(EntityFlags.Clothing))
                    continue;

                if (!resource.isFree())
                    continue;

                int warmth = resource.getResourceType().getAttribute(ResourceAttribute.Warmth);
                if (warmth > maxWarmth)
                    continue;

                int primaryAttributeValue = resource.getResourceType().getAttribute(attribute);
                if (primaryAttributeValue <= 0)
                    continue;
                int secondaryAttributeValue = secondaryAttribute == ResourceAttribute.Count ? 0 : resource.getResourceType().getAttribute(secondaryAttribute);
                float score = Vector3.Distance(resource.getPosition(), being.getPosition()) - primaryAttributeValue * 200 - secondaryAttributeValue * 100;
                if (score >= maxScore)
                    continue;

                if (!being.reachable(resource))
                    continue;

                maxScore = score;
                bestOutfit = resource;
            }

            return bestOutfit;
        }

        public Resource findBestFreeResource(Being being, ResourceType resourceType, float maxDistance)
        {
            float maxDistanceSq = maxDistance * maxDistance;
            // The squared limit is what the score callback compares against.
            return EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities(resourceType), being, getFreeResourceNearScore, maxDistanceSq);
        }

        public Transport findFreeTransportWithResource(Being being, ResourceType resourceType, float maxDistance)
        {
            float maxDistanceSq = maxDistance * maxDistance;
            // The squared limit and the resource type are packed into one KeyValuePair, because
            // score callbacks take a single object parameter.
            return EntitySearch.findBestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, 
                                                                  getFreeTransportWithResourceNearScore, 
                                                                  new KeyValuePair<float, ResourceType>(maxDistanceSq, resourceType));
        }

        private bool getFreeResourceNearScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            float maxDistanceSq = (float)parameter;
            if (!resource.isFree())
                return false;

            if ((resource.getPosition() - position).sqrMagnitude >= maxDistanceSq)
                return false;

            // Each unit of condition value adds 100, so at similar distances the resource with the
            // lower condition value is chosen.
            score = Vector3.Distance(resource.getPosition(), position) + resource.getCondition().getValue() * 100;
            return true;
        }

        private bool getFreeTransportWithResourceNearScore(Transport transport, Vector3 position, object parameter, ref float score)
        {
            var parameters = (KeyValuePair<float, ResourceType>)parameter;
            float maxDistanceSq = parameters.Key;
            ResourceType resourceType = parameters.Value;

            if (transport.getTeam() != Team.Player)
                return false;

            if (transport.hasAnyFlag(EntityFlags.VeryHeavy))
                return false;

            if (!transport.isFree())
                return false;

            if (!transport.containsAny(resourceType))
                return false;

            if ((transport.getPosition() - position).sqrMagnitude >= maxDistanceSq)
                return false;

            score = Vector3.Distance(transport.getPosition(), position);
            return true;
        }

        /// <summary>
        /// Same as getFreeResourceNearScore but without a distance limit.
        /// </summary>
        private bool getFreeResourceAnywhereScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (!resource.isFree())
                return false;

            score = Vector3.Distance(resource.getPosition(), position) + resource.getCondition().getValue() * 100;
            return true;
        }

        /// <summary>
        /// Searches every resource type carrying the flags, threading the best match and its score
        /// through each call.
        /// </summary>
        public Resource findBestFreeResource(Being being, EntityFlags flags)
        {
            List<EntityType> resourceEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int entityTypeCount = resourceEntityTypes.Count;

            PhysicalEntity nearestEntity = null;
            float minDistance = float.MaxValue;
            for (int i = 0; i < entityTypeCount; ++i)
            {
                nearestEntity = EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities(resourceEntityTypes[i]), being, getFreeResourceAnywhereScore, 10000.0f, nearestEntity, ref minDistance);
            }

            return (Resource)nearestEntity;
        }

        public Resource findBestFreeResourceWithAttribute(Being being, ResourceAttribute attribute)
        {
            return EntitySearch.findBestReachablePredicateTyped<Resource>(getAttributeResources(attribute), being, getResourceWithAttributeScore, attribute);
        }

        public bool getResourceWithAttributeScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.isFree())
            {
                ResourceAttribute attribute = (ResourceAttribute)parameter;
                int value = resource.getResourceType().getAttribute(attribute);
                // Each attribute point takes 10 off the cost, so a resource 10 units farther with
                // one more point ties.
                score = Vector3.Distance(resource.getPosition(), position) - value * 10;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The best-scoring animal prey within the hunt radius is preferred. Otherwise the nearest
        /// active, living player human within the radius is chosen, and null when neither is found.
        /// </summary>
        public Being findBestAnimalPrey(Animal predator)
        {
            Vector3 position = predator.getPosition();

            AnimalType species = predator.getAnimalType();
            float radius = species.getHuntRadius();
            Animal prey = EntitySearch.findBestPredicate<Animal>(getTypeEntities<Animal>(), position, getAnimalPreyScore, predator.getAnimalType());
            if (prey != null && (prey.getPosition() - position).magnitude < radius)
                return prey;

            Human human = EntitySearch.findNearestPredicate<Human>(getTeamEntities(Team.Player).getTypeEntities<Human>(), position, isActiveAlive);
            if (human != null && (human.getPosition() - position).magnitude < radius)
                return human;

            return null;
        }

        /// <summary>
        /// Active, living non-predators of another species in the predator's environment qualify.
        /// The cost adds 50 for adults, 100 for domestic, 100 for neutral team, a tenth of max
        /// health and 5 per attacker. For example, a neutral adult 40 away with max health 200
        /// scores 40 + 50 + 100 + 20 = 210.
        /// </summary>
        public bool getAnimalPreyScore(Animal animal, Vector3 position, object parameter, ref float score)
        {
            AnimalType species = (AnimalType)parameter;
            AnimalType animalType = animal.getAnimalType();
            if (!animal.isActive())
                return false;
            if (animalType.getEnvironmentType() != species.getEnvironmentType())
                return false;
            if (animalType.isPredator())
                return false;
            if (!animal.isAlive())
                return false;
            if (animalType == species)
                return false;

            score = Vector3.Distance(position, animal.getPosition());
            if (animal.getAge() == Age.Adult)
                score += 50;

            if (animal.hasAnyFlag(EntityFlags.Domestic))
                score += 100;
            if (animal.getTeam() == Team.Neutral)
                score += 100;

            score += animal.getMaxHealth() * 0.1f;
            score += animal.getTargeterCount() * 5;

            return true;
        }

        /// <summary>
        /// The oldest living player animal of the type. Starting at −1 lets an animal of age 0
        /// qualify, and ties keep the first found.
        /// </summary>
        public Animal findAnimalForSlaughter(AnimalType animalType)
        {
            int age = -1;
            Animal animalTarget = null;

            List<Entity> animals = getTeamEntities(Team.Player).getTypeEntities(animalType);
            if (animals != null)
            {
                int animalCount = animals.Count;
                for (int i = 0; i < animalCount; ++i)
                {
                    Animal animal = (Animal)animals[i];
                    if (animal.isAlive() && animal.getYearsOld() > age)
                    {
                        age = animal.getYearsOld();
                        animalTarget = animal;
                    }
                }
            }
            return animalTarget;
        }

        /// <summary>
        /// Several searches share minScore and the current target, so the result is the lowest cost
        /// across player humans, manned watchtowers (ranged only), closed gates and built walls
        /// (melee only), player animals and any regular structure.
        /// </summary>
        public PhysicalEntity findBestRaiderTarget(Raider raider, float maxBeingDistance, bool meleeWeapon, bool rangedWeapon)
        {
            float minScore = float.MaxValue;
            PhysicalEntity target = null;

            float maxDistanceSq = maxBeingDistance * maxBeingDistance;

            target = EntitySearch.findBestReachablePredicateTyped<Human>(getTeamEntities(Team.Player).getHumans(),
                                    raider,
                                    getBeingRaiderTargetScore, maxDistanceSq,
                                    target, ref minScore);

            if (rangedWeapon)
            {
                target = EntitySearch.findBestPredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(),
                                        raider.getPosition(),
                                        getWatchtowerRaiderTargetScore, float.MaxValue,
                                        target, ref minScore);
            }

            if (meleeWeapon)
            {
                target = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(),
                                        raider,
                                        getGateRaiderTargetScore, raider.getGateDistancePenalty(),
                                        target, ref minScore);
            }

            if (meleeWeapon)
            {
                target = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getTypeEntities<Structure>(),
                                        raider,
                                        getWallRaiderTargetScore, raider.getWallDistancePenalty(),
                                        target, ref minScore);
            }

            target = EntitySearch.findBestReachablePredicateTyped<Animal>(getTeamEntities(Team.Player).getAnimals(),
                                    raider,
                                    getBeingRaiderTargetScore, maxDistanceSq,
                                    target, ref minScore);

            target = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(),
                                    raider,
                                    getStructureRaiderTargetScore, null,
                                    target, ref minScore);

            return target;
        }

        /// <summary>
        /// The target must be a valid attack target, not swimming, strictly inside the squared
        /// limit and not young. Cost is distance plus 10 per attacker, plus 25 when domestic.
        /// </summary>
        public bool getBeingRaiderTargetScore(Being target, Vector3 position, object parameter, ref float score)
        {
            float maxBeingDistanceSq = (float)parameter;

            if (!target.isValidAttackTarget())
                return false;

            if (target.isSwimming())
                return false;

            if ((target.getPosition() - position).sqrMagnitude >= maxBeingDistanceSq)
                return false;

            if (target.getAge() == Age.Young)
                return false;

            score = Vector3.Distance(target.getPosition(), position);
            score += target.getTargeterCount() * 10;

            if (target.hasAnyFlag(EntityFlags.Domestic))
                score += 25;

            return true;
        }

        /// <summary>
        /// The parameter is compared with the squared distance. findBestRaiderTarget passes
        /// float.MaxValue, which lets every distance through. Manned towers get 25 off the cost.
        /// </summary>
        public bool getWatchtowerRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float weaponRange = (float)parameter;
            if (!target.isValidAttackTarget())
                return false;

            if (!target.hasAnyFlag(EntityFlags.Watchtower))
                return false;

            if (!target.containsAny<HumanType>())
                return false;

            if ((target.getPosition() - position).sqrMagnitude >= weaponRange)
                return false;

            score = Vector3.Distance(target.getPosition(), position);
            score -= 25;
            score += target.getTargeterCount() * 10;
            return true;
        }

        /// <summary>
        /// Closed gates only. Cost is distance minus 10, plus 10 per attacker, plus the raider's
        /// gate penalty passed as parameter.
        /// </summary>
        public bool getGateRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float extraDistance = (float)parameter;

            if (!target.isValidAttackTarget())
                return false;

            if (!target.hasAnyFlag(EntityFlags.Gate))
                return false;

            if (target.isOpen())
                return false;

            score = Vector3.Distance(target.getPosition(), position);
            score -= 10;
            score += target.getTargeterCount() * 10;
            score += extraDistance;
            return true;
        }

        /// <summary>
        /// Built walls only. Cost is distance plus 10 per attacker plus 15, plus the raider's wall
        /// penalty.
        /// </summary>
        public bool getWallRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float extraDistance = (float)parameter;

            if (!target.isValidAttackTarget())
                return false;

            if (!target.isBuilt())
                return false;

            if (!target.hasAnyFlag(EntityFlags.Wall))
                return false;

            score = Vector3.Distance(target.getPosition(), position);
            score += target.getTargeterCount() * 10;
            score += 15;
            score += extraDistance;

            return true;
        }

        /// <summary>
        /// Any valid structure. Shelters cost 100 extra and others 200, so both rank behind nearby
        /// humans, towers, gates and walls of similar distance.
        /// </summary>
        public bool getStructureRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            if (!target.isValidAttackTarget())
                return false;

            score = Vector3.Distance(target.getPosition(), position);
            score += target.getTargeterCount() * 10;
            if (target.hasAnyFlag(EntityFlags.Shelter))
            {
                score += 100;
            }
            else
            {
                score += 200;
            }

            return true;
        }

        public Structure findBestBarrierToAttack(Vector3 position)
        {
            return EntitySearch.findBestPredicate<Structure>(getTypeEntities<Structure>(), position, getBarrierScore, null);
        }

        /// <summary>
        /// Walls and gates only. Condition value times max health is added to distance, so at
        /// similar range a barrier with a lower product is chosen.
        /// </summary>
        public bool getBarrierScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            if (!structure.hasAnyFlag(EntityFlags.Wall | EntityFlags.Gate))
                return false;

            score = Vector3.Distance(position, structure.getPosition());
            score += structure.getCondition().getValue() * structure.getStructureType().getMaxHealth();

            return true;
        }

        /// <summary>
        /// Rate-limited: after a search finds nothing, the cooldown is set to 1 and fixedUpdate
        /// counts it down. A successful search leaves the cooldown alone, so the next call scans
        /// again.
        /// </summary>
        public Resource findBestUnstoredResource(Human human)
        {
            if (mState.FindUnstoredResourceCooldown <= 0)
            {
                Resource resource = EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities<Resource>(), human, getUnstoredResourceScore, human);
                if (resource == null)
                    mState.FindUnstoredResourceCooldown = 1;
                return resource;
            }

            return null;
        }

        /// <summary>
        /// Accepts resources unstored for some time, with no targeters, currently unstored and
        /// carryable by the human. Cost is distance minus unstored time minus 50 × (1 − condition),
        /// so resources left out longer or with a lower condition value are picked first.
        /// </summary>
        public bool getUnstoredResourceScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.getUnstoredTime() <= 0)
                return false;

            if (resource.getTargeterCount() > 0)
                return false;

            if (!resource.isCurrentlyUnstored())
                return false;

            Human human = (Human)parameter;
            if (!human.canCarryResource(resource))
                return false;

            score = Vector3.Distance(position, resource.getPosition());
            score -= resource.getUnstoredTime();
            score -= (1 - resource.getCondition().getValue()) * 50;
            return true;
        }

        /// <summary>
        /// Returns null when the player has no transport index at all, and otherwise a list that
        /// may be empty. Transports already queued for destruction are left out.
        /// </summary>
        public List<Transport> findUnbuildTransports(Structure producerStructure)
        {
            List<Entity> entities = getTeamEntities(Team.Player).getTypeEntities<Transport>();
            if (entities != null)
            {
                List<Transport> transports = new List<Transport>(entities.Count);
                int transportCount = entities.Count;
                for (int i = 0; i < transportCount; ++i)
                {
                    Transport transport = (Transport)entities[i];
                    if (!transport.isBuilt() && transport.getProducerStructure() == producerStructure && !isPendingDestruction(transport))
                        transports.Add(transport);
                }
                return transports;
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive name match over humans of every team. Returns the first in index
        /// order.
        /// </summary>
        public Human findNamed(string name)
        {
            List<Human> humans = mAllEntities.getHumans();
            int entityCount = humans.Count;
            for(int i=0; i< entityCount;++i)
            {
                if (humans[i].getName() == name)
                    return humans[i];
            }
            return null;

        }
        #endregion

        /// <summary>
        /// Every well structure strictly within radius, in index order rather than by distance.
        /// </summary>
        public List<Structure> findWells(Vector3 position, float radius)
        {
            List<Structure> wells = new List<Structure>();

            float radiusSq = radius * radius;
            List<Entity> structures = getTypeEntities<Structure>();
            int structureCount = structures.Count;
            for (int i = 0; i < structureCount; ++i)
            {
                Structure structure = (Structure)structures[i];
                if (structure.hasAnyFlag(EntityFlags.Well))
                {
                    if ((structure.getPosition() - position).sqrMagnitude < radiusSq)
                        wells.Add(structure);
                }
            }

            return wells;
        }

        /// <summary>
        /// Returns the first free resource in the list of the existing tool's primary attribute
        /// that lies within maxDistance and is better. This is the first in list order, not the
        /// nearest.
        /// </summary>
        public Resource findBetterTool(Vector3 position, ResourceType existingToolType, float maxDistance)
        {
            ResourceAttribute attribute = existingToolType.getPrimaryAttribute();
            List<Resource> resources = getAttributeResources(attribute);

            int resourceCount = resources.Count;
            float maxDistanceSq = maxDistance * maxDistance;
            for (int i = 0; i < resourceCount; ++i)
            {
                Resource resource = resources[i];

                if (!resource.isFree())
                    continue;

                float distanceSq = (resource.getPosition() - position).sqrMagnitude;
                if (distanceSq >= maxDistanceSq)
                    continue;

                if (resource.getResourceType().isBetterThan(existingToolType))
                    return resource;
            }
            return null;
        }

        /// <summary>
        /// Takes the nearest free transport reachable from position and keeps it only within
        /// maxDistance. Nothing nearer could qualify.
        /// </summary>
        private Transport findFreeTransportNearby(Being being, Vector3 position, float maxDistance)
        {
            Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestFreeTransport(being, position);
            if (transport != null && (transport.getPosition() - position).sqrMagnitude < maxDistance * maxDistance)
                return transport;

            return null;
        }

        /// <summary>
        /// Looks within maxDistance of the start, then of the end, then of the midpoint, in that
        /// order.
        /// </summary>
        public Transport findFreeTransport(Being being, Vector3 initialPosition, Vector3 endPosition, float maxDistance)
        {
            Transport transport = findFreeTransportNearby(being, initialPosition, maxDistance);
            if (transport == null)
                transport = findFreeTransportNearby(being, endPosition, maxDistance);
            if (transport == null)
                transport = findFreeTransportNearby(being, (endPosition + initialPosition) * 0.5f, maxDistance);

            return transport;
        }

        /// <summary>
        /// Same as findFreeTransportNearby, but the transport must carry no resources.
        /// </summary>
        private Transport findEmptyTransportNearby(Being being, Vector3 position, float maxDistance)
        {
            Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestEmptyTransport(being, position);
            if (transport != null && (transport.getPosition() - position).sqrMagnitude < maxDistance * maxDistance)
                return transport;

            return null;
        }

        /// <summary>
        /// Tries the start, then the end, then the midpoint, as findFreeTransport does, but for
        /// empty transports.
        /// </summary>
        public Transport findEmptyTransport(Being being, Vector3 initialPosition, Vector3 endPosition, float maxDistance)
        {
            Transport transport = findEmptyTransportNearby(being, initialPosition, maxDistance);
            if (transport == null)
                transport = findEmptyTransportNearby(being, endPosition, maxDistance);
            if (transport == null)
                transport = findEmptyTransportNearby(being, (endPosition + initialPosition) * 0.5f, maxDistance);

            return transport;
        }
        /// <summary>
        /// The first idle, living, active adult player human carrying no tool. Every player human
        /// is cast to Resident.
        /// </summary>
        public Resident findToolLessResident()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int humanCount = humans.Count;
                for (int i = 0; i < humanCount; ++i)
                {
                    Resident human = (Resident)humans[i];
                    if (!human.isAlive() || !human.isActive() || human.getAge() < Age.Adult || !human.isIdle())
                        continue;

                    if (human.findItem(EntityFlags.Tool) == null)
                        return human;
                }
            }

            return null;
        }

        /// <summary>
        /// The first living, active player human without an outfit, of any age.
        /// </summary>
        public Resident findResidentWithNoOutfit()
        {
            List<Human> residents = getTeamEntities(Team.Player).getHumans();
            if (residents != null)
            {
                int humanCount = residents.Count;
                for (int i = 0; i < humanCount; ++i)
                {
                    Resident human = (Resident)residents[i];
                    if (human.isAlive() && human.isActive() && human.getOutfit() == null)
                        return human;
                }
            }

            return null;
        }

        /// <summary>
        /// True when any resource type present has fuel content, whether or not the resource is
        /// free or stored.
        /// </summary>
        public bool anyFuel()
        {
            List<Entity> resources = getTypeEntities<Resource>();
            if (resources != null)
            {
                int resourceCount = resources.Count;
                for (int i = 0; i < resourceCount; ++i)
                {
                    Resource resource = (Resource)resources[i];
                    if (resource.getResourceType().getFuelContent() > 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mine structures strictly within radius whose produced resource's entity type is the
        /// given type.
        /// </summary>
        public List<Structure> findMines(ResourceType resourceType, Vector3 position, float radius)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            float radiusSq = radius * radius;
            List<Structure> foundStructures = new List<Structure>();
            int structureCount = structures.Count;
            for (int i = 0; i < structureCount; ++i)
            {
                Structure structure = (Structure)structures[i];
                if ((structure.getPosition() - position).sqrMagnitude >= radiusSq)
                    continue;

                if (structure.hasAnyFlag(EntityFlags.Mine) && structure.getStructureType().getProducedResource().getEntityType() == resourceType)
                    foundStructures.Add(structure);
            }
            return foundStructures;
        }

        /// <summary>
        /// Collects up to max carryable, untargeted, currently unstored resources within radius of
        /// the given resource, not of the human, in index order. Heavy ones are skipped unless
        /// allowed. The limit is checked after adding, so max 0 still returns up to one resource.
        /// </summary>
        public List<Resource> findUnstoredResourcesNear(Human human, Resource resource, float radius, int max, bool heavyAllowed)
        {
            List<Entity> resources = getTypeEntities<Resource>();
            Vector3 resourcePosition = resource.getPosition();
            float radiusSq = radius * radius;
            List<Resource> foundResources = new List<Resource>();
            int resourceCount = resources.Count;
            for (int i = 0; i < resourceCount; ++i)
            {
                Resource nearResource = (Resource)resources[i];
                if (nearResource == resource)
                    continue;

                if (!heavyAllowed && nearResource.hasAnyFlag(EntityFlags.Heavy))
                    continue;

                if (nearResource.getTargeterCount() > 0)
                    continue;

                if (!human.canCarryResource(nearResource))
                    continue;

                if (!nearResource.isCurrentlyUnstored())
                    continue;

                if ((resourcePosition - nearResource.getPosition()).sqrMagnitude >= radiusSq)
                    continue;

                foundResources.Add(nearResource);

                if (foundResources.Count >= max)
                    break;
            }
            return foundResources;
        }

        /// <summary>
        /// Collects free resources near the given one, taking each type only as often as the
        /// required amounts allow. For example, with 2 wood and 1 stone required, a third wood is
        /// skipped. The amounts are cloned, so the caller's copy is left intact.
        /// </summary>
        public List<Resource> findFreeResourcesNear(Resource resource, EntityAmounts requiredResources, float radius, int max, bool heavyAllowed)
        {
            List<Resource> foundResources = new List<Resource>();

            if (requiredResources == null || !requiredResources.anyEntities())
                return foundResources;

            List<Entity> resources = getTypeEntities<Resource>();
            Vector3 resourcePosition = resource.getPosition();
            float radiusSq = radius * radius;

            EntityAmounts requiredResourcesClone = requiredResources.clone();

            int resourceCount = resources.Count;
            for (int i = 0; i < resourceCount; ++i)
            {
                Resource nearResource = (Resource)resources[i];
                if (nearResource == resource)
                    continue;

                if (!heavyAllowed && nearResource.hasAnyFlag(EntityFlags.Heavy))
                    continue;

                if (!nearResource.isFree())
                    continue;

                if ((resourcePosition - nearResource.getPosition()).sqrMagnitude >= radiusSq)
                    continue;

                ResourceType resourceType = nearResource.getResourceType();
                if (requiredResourcesClone.getAmount(resourceType) <= 0)
                    continue;

                foundResources.Add(nearResource);
                requiredResourcesClone.remove(resourceType, 1);

                if (foundResources.Count >= max)
                    break;
            }
            return foundResources;
        }

        /// <summary>
        /// Forwards to the navigation graph of the current EntityManager instance.
        /// </summary>
        public NavigationNode findNearestNode(Vector3 position, NodePredicate predicate, object parameter = null)
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestNode(position, predicate, parameter);
        }

        public NavigationNode findNearestWalkableNode(Vector3 position)
        {
            // Passes the water height plus 10 as the second argument to the graph's search.
            return TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestWalkableNode(position, TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 10);
        }

        /// <summary>
        /// Calls setTransitionShader on every structure and reports whether any of them returned
        /// true.
        /// </summary>
        public bool setTransitionShader(TextureSet textureSet)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            bool setTransition = false;
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    if (structure.setTransitionShader(textureSet))
                        setTransition = true;
                }
            }
            return setTransition;
        }

        /// <summary>
        /// Spreads the update over four frames. Structure i is updated when i and frameIndex agree
        /// in their low two bits, so structure 6 updates when frameIndex &amp; 3 is 2.
        /// </summary>
        public void setTransition(float transition, int frameIndex)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    if ((i & 3) != (frameIndex & 3))
                        continue;

                    Structure structure = (Structure)structures[i];
                    structure.setTransition(transition);
                }
            }
        }

        /// <summary>
        /// Sets the static shader on every structure at once, with no frame spreading.
        /// </summary>
        public void setStaticShader(TextureSet textureSet)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    structure.setStaticShader(textureSet);
                }
            }
        }

        /// <summary>
        /// Sums the human slot capacity of operational rest places across all indexed structures.
        /// </summary>
        public int getHumanCapacity()
        {
            List<Entity> structures = getTypeEntities<Structure>();
            int capacity = 0;
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    if (!structure.isOperational() || !structure.hasAnyFlag(EntityFlags.Restplace))
                        continue;

                    capacity += structure.getStructureType().getCapacity(SlotType.Human);
                }
            }
            return capacity;
        }

        /// <summary>
        /// Sums the animal slot capacity of operational shelters.
        /// </summary>
        public int getAnimalCapacity()
        {
            List<Entity> structures = getTypeEntities<Structure>();
            int capacity = 0;
            if (structures != null)
            {
                int structureCount = structures.Count;
                for (int i = 0; i < structureCount; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    if (!structure.isOperational() || !structure.hasAnyFlag(EntityFlags.Shelter))
                        continue;

                    capacity += structure.getStructureType().getCapacity(SlotType.Animal);
                }
            }
            return capacity;
        }

        /// <summary>
        /// Collects the points next to player structures that the graph should treat as pending:
        /// both sides of each gate 3 units along its direction, each door front 2 units out, or the
        /// structure position when it has no door anchors. When the player has no structure index,
        /// null is passed.
        /// </summary>
        public void onNavigationGraphUpdated()
        {
            List<Entity> structures = getTeamEntities(Team.Player).getRegularStructures();
            List<Vector3> pendingNodes = null;
            if (structures != null)
            {
                pendingNodes = new List<Vector3>();
                for (int i = 0; i < structures.Count; ++i)
                {
                    Structure structure = (Structure)structures[i];
                    if (structure.isDestroyed())
                        continue;

                    if (structure.hasAnyFlag(EntityFlags.Gate))
                    {
                        pendingNodes.Add(structure.getPosition() - structure.getDirection() * 3);
                        pendingNodes.Add(structure.getPosition() + structure.getDirection() * 3);
                    }
                    else
                    { 
                        GameObject[] doorObjects = Util.getObjectsWithTextTag(structure.getStructureType().getModel(0), "DoorAnchor");
                        GameObject rendererObject = structure.getRendererObject();
                        if(doorObjects != null && doorObjects.Length > 0)
                        {
                            for(int j=0; j< doorObjects.Length;++j)
                            {
                                GameObject doorObject = doorObjects[j];
                                // Here the 2-unit offset is added in model space before
                                // TransformPoint, while intersectsOtherDoors transforms the
                                // direction separately.
                                Vector3 doorPosition = rendererObject.transform.TransformPoint(doorObject.transform.position + doorObject.transform.forward * 2);
                                pendingNodes.Add(doorPosition);
                            }
                        }
                        else
                        {
                            pendingNodes.Add(structure.getPosition());
                        }
                    }
                }
            }
            mNavigationGraph.onUpdated(pendingNodes == null ? null : pendingNodes.ToArray());
        }

        /// <summary>
        /// First indexed plant whose type uses the tree prototype index, or null.
        /// </summary>
        public Plant getFirstPlantedTree(int treePrototypeIndex)
        {
            List<Entity> plants = getTypeEntities<Plant>();
            if (plants != null)
            {
                int plantCount = plants.Count;
                for (int i = 0; i < plantCount; ++i)
                {
                    Plant plant = (Plant)plants[i];
                    if (plant.getPlantType().getTreePrototypeIndex() == treePrototypeIndex)
                        return plant;
                }
            }
            return null;
        }

        /// <summary>
        /// Indexes the four-slot array with the team's enum value.
        /// </summary>
        public TeamEntities getTeamEntities(Team team)
        {
            return mTeamEntities[(int)team];
        }

        /// <summary>
        /// True when any being of the type is male and Adult or older.
        /// </summary>
        public bool anyFertileMales(BeingType beingType)
        {
            List<Entity> beings = getTypeEntities(beingType);
            int beingCount = beings.Count;
            for (int i = 0; i < beingCount; ++i)
            {
                Being being = (Being)beings[i];
                if (being.getGender() == Gender.Male && being.getAge() >= Age.Adult)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Flags every player resident Adult or older within radius as Victorious.
        /// </summary>
        public void setResidentVictorious(Vector3 position, float radius)
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            int humanCount = humans.Count;
            float radiusSq = radius * radius;
            for (int i = 0; i < humanCount; ++i)
            {
                Resident resident = (Resident)humans[i];
                if ((resident.getPosition() - position).sqrMagnitude >= radiusSq)
                    continue;
                if (resident.getAge() < Age.Adult)
                    continue;
                resident.setStatusFlag(StatusFlags.Victorious);
            }
        }

        /// <summary>
        /// Offsets the morale of every player resident within radius by amount, whatever the age.
        /// </summary>
        public void offsetResidentMorale(Vector3 position, float radius, float amount)
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            int humanCount = humans.Count;
            float radiusSq = radius * radius;
            for (int i = 0; i < humanCount; ++i)
            {
                Resident resident = (Resident)humans[i];
                if ((resident.getPosition() - position).sqrMagnitude >= radiusSq)
                    continue;
                resident.getMorale().offset(amount);
            }
        }

        /// <summary>
        /// Counts the tech types known to EntityTypeManager that have no registered entity.
        /// </summary>
        public int countLockedTechs()
        {
            List<EntityType> techs = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();
            int count = 0;
            for (int i = 0; i < techs.Count; ++i)
            {
                if (!isTechUnlocked((TechType)techs[i]))
                    ++count;
            }
            return count;
        }

        /// <summary>
        /// Toggled by Ctrl+Shift+K in onGui.
        /// </summary>
        public bool shouldShowMarkers()
        {
            return mShouldShowMarkers;
        }
    }
}
