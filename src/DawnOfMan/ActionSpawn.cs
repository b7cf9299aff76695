/*
 * Creates entities, resources or animals when a scenario runs this action, using settings that
 * deserialize reads into mState. run parses the Placement string as a Placement enum value and
 * picks a branch from it: a grid or circle around the settlement start location, storage
 * structures, residents lacking a tool or clothing, animals at a set position, or a plain animal
 * spawn. If the string does not parse, it is taken as the name of an entity that receives the
 * resources. The grid and circle branches go through spawnEntity, which builds the spawn
 * parameters and uses entityTypeToSystemType to pick the runtime class.
 */
using UnityEngine;
using MeldeMex;
using System;

namespace DawnOfMan
{
    public class ActionSpawn : ScenarioAction
    {
        /// <summary>
        /// Settings read from the scenario definition; the Age and Gender defaults equal the
        /// defaults of spawnEntity's matching parameters.
        /// </summary>
        class State
        {
            public EntityTypeRef<PhysicalEntityType> EntityType = new EntityTypeRef<PhysicalEntityType>("Undefined");
            /// <summary>
            /// Either the name of a Placement enum value or, when it fails to parse, the name of an
            /// existing entity that receives the resources.
            /// </summary>
            public string Placement = "Random";
            public int Amount = 1;
            /// <summary>
            /// Angle is the step in degrees between entity-count slots in the circular placement,
            /// and Radius is that circle's distance from the start location.
            /// </summary>
            public float Angle = 60f;
            public float Radius = 10f;
            public Age Age = Age.Count;
            /// <summary>
            /// A value above zero takes precedence over Age when spawnEntity builds its parameters.
            /// </summary>
            public int YearsOld = 0;
            public Gender Gender = Gender.Count;
            public string Name = null;
            /// <summary>
            /// Map coordinates for Position placement; x becomes world x and y becomes world z,
            /// with height 0.
            /// </summary>
            public Vector2 Position = Constants.Vector2Zero;
            /// <summary>
            /// Read only by Position placement, to choose between a group spawn, a single leader or
            /// followers of an existing animal.
            /// </summary>
            public SpawnType SpawnType = SpawnType.Auto;
            public BehaviorFlags Behaviour = BehaviorFlags.None;
        };

        private readonly State mState = new State();

        public ActionSpawn() { }

        public override void run(Scenario scenario)
        {
            PhysicalEntityType entityType = mState.EntityType.Value;

            PhysicalEntity prevEntity = null;
            Vector3 startLocation = SettlementManager.CurrentInstance.getStartLocation();

            EntityManager em = EntityManager.CurrentInstance;

            Vector3 termralSize = TerrainManager.CurrentInstance.getTerrainSize();
            // Horizontal centre of the terrain on x, at the full terrain depth on z: a 1024 by
            // 1024 terrain gives (512, 0, 1024). Storage and human searches start from here.
            Vector3 centerStorageSearchPos = new Vector3(termralSize.x * 0.5f, 0, termralSize.z);

            Placement placement = Placement.Count;
            if (mState.Placement.parseEnum(ref placement))
            {
                if (placement == Placement.StartLocation)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        // The grid slot is taken from the manager's total entity count, not from
                        // i.
                        int amount = em.getEntityCount();
                        // The slots form a band five columns wide centred on the start location, 6
                        // units apart. A count of 13 gives row 13/5-2 = 0 and col 13%5-2 = 1, an
                        // offset of (0, 0, 6); a count of 0 gives (-12, 0, -12).
                        int row = (amount / 5) - 2;
                        int col = (amount % 5) - 2;
                        Vector3 location = startLocation + new Vector3(row * 6f,
                                                                        0,
                                                                        col * 6f);

                        spawnEntity(entityType, location, 0, mState.Age, mState.YearsOld, mState.Gender, mState.Name,
                                    mState.Behaviour);
                    }
                } else if (placement == Placement.StartLocationCircular)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        int amount = em.getEntityCount();
                        // The slot is again the entity count: with Angle 60, a count of 3 gives
                        // 180 degrees, so sin 0 and cos -1 place it at (0, 0, -Radius) from the
                        // start. The added PI turns the facing to point back toward the start
                        // location.
                        float angle = amount * mState.Angle * Mathf.Deg2Rad;
                        Vector3 location = startLocation + new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * mState.Radius;
                        spawnEntity(entityType, location, angle + Mathf.PI, mState.Age, mState.YearsOld, mState.Gender, mState.Name, mState.Behaviour);
                    }
                }
                else if (placement == Placement.Storage)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        // One storage keeps being filled until it has no space for this type. It
                        // is then replaced by the best storage near the search position, or,
                        // failing that, by the nearest storage structure to the start location.
                        if (prevEntity == null || !prevEntity.hasResourceSpace(entityType))
                        {
                            prevEntity = em.findBestStorage(centerStorageSearchPos, (ResourceType)entityType);
                            if (prevEntity == null)
                            {
                                prevEntity = TransientSingleton<EntityManager>.CurrentInstance.findNearestStructure(startLocation, EntityFlags.Storage);
                            }
                        }
                        if (prevEntity != null)
                        {
                            Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource((ResourceType)entityType, prevEntity.getPosition());
                            prevEntity.storeItem(resource, SlotType.Count);

                        } else
                        {
                            // Throws on the first resource for which neither search found a
                            // storage.
                            throw new System.Exception("Could not find storage for: " + entityType);
                        }
                    }
                } else if (placement == Placement.Human)
                {

                    for (int i = 0; i < mState.Amount; ++i)
                    {

                        Human human = null;

                        // Only tool and clothing types are accepted. Each iteration looks for a
                        // resident near the search position who lacks this item, and throws for
                        // any other type.
                        if (entityType.hasAnyFlag(EntityFlags.Tool))
                            human = em.findNearestToollessResident(centerStorageSearchPos, (ResourceType)entityType);
                        else if (entityType.hasAnyFlag(EntityFlags.Clothing))
                            human = em.findNearestUnclothedResident(centerStorageSearchPos, (ResourceType)entityType);
                        else
                            throw new System.Exception("Human placement option only applies to Tools " +
                                "or Clothing, and not: " + entityType.getName());

                        if (human != null)
                        {
                            Resource resource = em.createResource((ResourceType)entityType, human.getPosition());

                            if (human != null)
                            {
                                // Clothing also makes the resident call rectivate, and
                                // setAutoToolProp runs for both tools and clothing.
                                human.storeItem(resource, SlotType.Count);

                                if (entityType.hasAnyFlag(EntityFlags.Clothing))
                                    human.rectivate();

                                human.setAutoToolProp();
                            }
                            else if (prevEntity != null)
                                prevEntity.storeItem(resource, SlotType.Count);
                            else
                                throw new System.Exception("Could not find storage to store resource: " + entityType.getName());
                        } else
                        {
                            // A missing resident only gives a visual warning, and the loop goes on
                            // to the remaining items.
                            ErrorManager.visualWarning("Could not find human to store resource: " + entityType.getName());
                        }

                    }

                } else if (placement == Placement.Position)
                {
                    // The entity type is cast to AnimalType here.
                    AnimalType animalType = (AnimalType)entityType;
                    switch (mState.SpawnType)
                    {
                        case SpawnType.Auto:
                            FaunaManager.CurrentInstance.spawnAnimals(animalType, mState.Amount, new Vector3(mState.Position.x, 0, mState.Position.y));
                            break;
                        case SpawnType.Leader:
                            // Leader spawns a single animal with the set Age and Gender and no
                            // leader, ignoring Amount.
                            FaunaManager.CurrentInstance.spawnAnimal(animalType, mState.Age, mState.Gender, null, new Vector3(mState.Position.x, 0, mState.Position.y));
                            break;
                        case SpawnType.Follower:
                            // Followers attach to the first existing entity of this animal type,
                            // and no position is passed for them.
                            Animal leader = (Animal)EntityManager.CurrentInstance.getTypeEntities(animalType)[0];
                            for (int i = 0; i < mState.Amount; ++i)
                                FaunaManager.CurrentInstance.spawnAnimal(animalType, mState.Age, mState.Gender, leader);
                            break;
                    }
                }
                else
                {
                    // Any other parsed Placement value spawns Amount animals through FaunaManager
                    // with no position.
                    FaunaManager.CurrentInstance.spawnAnimals((AnimalType)entityType, mState.Amount);
                }
                
            } else
            {
                // find entity named
                PhysicalEntity dest = em.findNearestNamed(Vector3.zero, mState.Placement);
                // A name that matches no entity is a scenario definition error, raised before any
                // resource is created.
                if (dest == null)
                    throw new ScenarioDefinitionError("Could not find entity named " + mState.Placement + ", to place: " + entityType.getId());
                
                for (int i = 0; i < mState.Amount; ++i)
                {
                    Resource resource = em.createResource((ResourceType)entityType, dest.getPosition());
                    dest.storeItem(resource, SlotType.Count);
                    // Clothing placed on a Human also makes it call rectivate, as in the Human
                    // placement branch.
                    if (entityType.hasAnyFlag(EntityFlags.Clothing) && dest is Human)
                        dest.rectivate();
                }
            }

        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        /// <summary>
        /// Creates one entity of the given type. rotation is in radians. Structures have their
        /// rotation and position snapped first, then every position is floored. Air entities are
        /// raised 25 units after spawning, and humans get the behaviour flags.
        /// </summary>
        public PhysicalEntity spawnEntity(PhysicalEntityType entityType, Vector3 position,
                                                 float rotation, Age age = Age.Count, int yearsOld = 0,
                                                 Gender gender = Gender.Count, string name = null,
                                                 BehaviorFlags behaviour = BehaviorFlags.None)
        {
            EntityManager em = EntityManager.CurrentInstance;

            StructureType structureType = entityType as StructureType;
            if (structureType != null)
            {
                float constRot = Mathf.Deg2Rad * structureType.getRotationAngle();
                // Rotation is rounded down to a multiple of the structure's rotation step. With a
                // 90 degree step, 3.49 rad gives Floor(3.49 / 1.5708) = 2, so the structure gets
                // PI, that is 180 degrees.
                rotation = Mathf.Floor(rotation / constRot) * constRot;
                // Structures sit on the nearest active navigation node, then move by their
                // placement offset, turned by the snapped rotation.
                position = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(position).getPosition();
                position += structureType.getOrientedPlacementOffset(Quaternion.Euler(0, Mathf.Rad2Deg * rotation, 0));
            }

            position = GameUtil.floorPosition(position);

            EntityParameters entityParameters;
            if (entityType is BuildableType)
            {
                // Buildable types get fixed parameter values, so the age, years, gender and name
                // arguments have no effect for them.
                entityParameters = new EntityParameters(position, Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0), -1, 1f, null);
            }
            else
            {
               
                if (yearsOld > 0)
                    entityParameters = new EntityParameters(position, Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0), yearsOld, gender, name);
                else
                    entityParameters = new EntityParameters(position, Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0), age, gender, name);
            }

            // onSpawn is called straight after creation, before the Air lift and the behaviour
            // flags are applied.
            PhysicalEntity entity = (PhysicalEntity)em.createEntity(entityTypeToSystemType(entityType), entityType, entityParameters);
            entity.onSpawn();

            if (entityType.getEnvironmentType() == EnvironmentType.Air)
                entity.setPosition(entity.getPosition() + Constants.Vector3Up * 25f);

            Human human = entity as Human;
            if (human != null)
            {
                human.setBehaviourFlags(behaviour);
            }

            return entity;
        }

        /// <summary>
        /// Maps a type definition to the runtime class that createEntity instantiates; a HumanType
        /// becomes a Resident. Any type not listed throws GameException.
        /// </summary>
        Type entityTypeToSystemType(PhysicalEntityType entityType)
        {
            if (entityType is ResourceType)
                return typeof(Resource);
            else if (entityType is HumanType)
                return typeof(Resident);
            else if (entityType is AnimalType)
                return typeof(Animal);
            else if (entityType is StructureType)
                return typeof(Structure);
            else if (entityType is TransportType)
                return typeof(Transport);
            else
                throw new GameException("Can not guess entity system type for entitytype: " + entityType.getName());

        }
    }
}
