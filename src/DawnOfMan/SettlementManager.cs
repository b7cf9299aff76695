/*
 * Runs the settlement-level simulation for one game. tick is the driver: it queues slaughter of
 * surplus domestic animals, recomputes welfare and prestige, counts down the migrant and trader
 * timers and spawns arrivals at a random map edge, repeats the alert sound, and checks for game
 * over. Welfare, prestige and resident count combine into the multipliers that scale those timers
 * and births. Every persisted value sits in one SaveState object that serialize and deserialize
 * pass through whole; only the alert sound timer sits outside it. Migration stays off until
 * setMigrationParameters gives a positive maximum, and traders stay off until setTraderPeriod
 * gives a positive period.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan
{
    public class SettlementManager : TransientSingleton<SettlementManager>,
        SelfSerializable
    {
        /// <summary>
        /// Checked after a migrant group spawns. With 12 residents of whom 1 is an adult female,
        /// the ratio is 0.083, which is below 0.167, so one extra adult female migrant is added if
        /// capacity remains.
        /// </summary>
        private const float MinAdultFemaleRatio = 1.0f / 6.0f;

        /// <summary>
        /// Holds all persisted settlement state. serialize and deserialize hand this whole object
        /// to the serializer.
        /// </summary>
        private class SaveState
        {
            public string SettlementName;

            public Vector3 StartLocation;

            public Vector3[] CombatPositions;

            /// <summary>
            /// Starts at 0.5 and is overwritten on the first tick by updateWelfare.
            /// </summary>
            public float Welfare = 0.5f;

            public float Prestige = 0.0f;

            public AlertLevel AlertLevel = AlertLevel.NoAlert;

            public TimeValue MigrationPeriod = new TimeValue(0.0f, TimeUnit.Seconds);

            public int MinMigrants = 0;

            public int MaxMigrants = 0;

            /// <summary>
            /// Counts down in seconds scaled by getMigrationFactor. A value of exactly zero also
            /// tells setMigrationParameters that no countdown is running yet.
            /// </summary>
            public float TimeToMigrants = 0.0f;

            /// <summary>
            /// Above this resident count the migration factor halves for every
            /// MigrationDecreaseHalfingPopulation more residents; see getPopulationMigrationFactor.
            /// </summary>
            public int MigrationDecreaseStartPopulation = 50;

            public int MigrationDecreaseHalfingPopulation = 50;

            public int BirthFactorStartPopulation = 150;

            public int BirthFactorHalfingPopulation = 100;

            public TimeValue TraderPeriod = new TimeValue(0.0f, TimeUnit.Seconds);

            /// <summary>
            /// Counts down like TimeToMigrants but is scaled only by the welfare and prestige
            /// factors. Zero means unset for setTraderPeriod.
            /// </summary>
            public float TimeToTrader = 0.0f;

            public GameplayFlags GameplayFlags = GameplayFlags.None;

            public EntityTypeRef<AnimalType> ControllableAnimal = new EntityTypeRef<AnimalType>();
        }

        private SaveState mState = new SaveState();

        /// <summary>
        /// Lives outside SaveState, so it is not saved. setAlertLevel resets it.
        /// </summary>
        private float mAlertSoundTimer = 0.0f;

        public SettlementManager()
        {
        }

        public void initState(string settlementName)
        {
            mState.SettlementName = settlementName;

            // If the scenario explicitly stipulated the position of the first structure, use that.
            ScenarioLocation location = Scenario.CurrentInstance.getLocation();
            if (location.Position != Constants.Vector2Zero)
            {
                // The scenario's 2D position maps x to world x and y to world z, at height 0,
                // before it is floored.
                mState.StartLocation = GameUtil.floorPosition(new Vector3(location.Position.x, 0.0f, location.Position.y));
            }
            // Otherwise, use an automatic algorithm.
            else
            {
                mState.StartLocation = findStartLocation();
            }
        }

        public Vector3 getStartLocation()
        {
            return mState.StartLocation;
        }

        /// <summary>
        /// Scores a grid over the central half of the terrain and returns the navigation node
        /// nearest the best point. Only a strictly higher score replaces the current best, so ties
        /// keep the earlier point. If every score is 0, the terrain centre is used.
        /// </summary>
        private Vector3 findStartLocation()
        {
            GeneratedTerrain terrain = TerrainManager.CurrentInstance.getTerrain();
            TerrainParameters terrainParameters = terrain.getParameters();
            Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
            Vector3 bestPosition = terrainSize * 0.5f;
            float bestScore = 0;
            // The grid uses 15-unit steps. On a terrain 1024 units wide, x runs 256, 271, ... 766,
            // which is 35 columns, and the same applies along z.
            for (float x = terrainSize.x * 0.25f; x < terrainSize.x * 0.75f; x += 15.0f)
            {
                for (float y = terrainSize.z * 0.25f; y < terrainSize.z * 0.75f; y += 15.0f)
                {
                    float score = evaluateStartPosition(terrain, new Vector2(x, y));
                    if (score > bestScore)
                    {
                        bestPosition = new Vector3(x, 0.0f, y);
                        bestScore = score;
                    }
                }
            }
            return EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(bestPosition).getPosition();
        }

        /// <summary>
        /// Points at height 0.1 or below score 0. Higher points score 1 minus the excess over 0.1,
        /// clamped, so height 0.4 gives 0.7 and heights of 1.1 or more give 0. The else-if chain
        /// adds at most one 0.5 bonus, when any of the four points 35 units away along the axes
        /// lies below 0.1, so the maximum score is 1.5.
        /// </summary>
        private float evaluateStartPosition(GeneratedTerrain terrain, Vector2 position)
        {
            float baseHeight = terrain.getHeight(position);
            if (baseHeight > 0.1f)
            {
                float score = 1.0f - Mathf.Clamp01(baseHeight - 0.1f);
                if (terrain.getHeight(position + new Vector2(35.0f, 0.0f)) < 0.1f)
                {
                    score += 0.5f;
                }
                else if (terrain.getHeight(position + new Vector2(-35.0f, 0.0f)) < 0.1f)
                {
                    score += 0.5f;
                }
                else if (terrain.getHeight(position + new Vector2(0.0f, -35.0f)) < 0.1f)
                {
                    score += 0.5f;
                }
                else if (terrain.getHeight(position + new Vector2(0.0f, 35.0f)) < 0.1f)
                {
                    score += 0.5f;
                }
                return score;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// For each domestic, non-commensal animal type the player owns, a negative amount-to-limit
        /// means the herd exceeds its limit. In that case one slaughter task is queued, but only if
        /// none is already pending for the type, so each call adds at most one task per type.
        /// </summary>
        public void updateDomesticAnimalSlaughter()
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            List<AnimalType> domesticAnimalTypes = EntityTypeManager.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic);
            TaskManager taskManager = TaskManager.CurrentInstance;

            int count = domesticAnimalTypes.Count;
            for (int i = 0; i < count; i++)
            {
                AnimalType animalType = domesticAnimalTypes[i];
                if (!animalType.hasAnyFlag(EntityFlags.Commensal))
                {
                    if (EntityManager.CurrentInstance.getEntityCount(animalType, Team.Player) > 0)
                    {
                        int amountToLimit = LimitsManager.CurrentInstance.getAmountToLimit(animalType);
                        if (amountToLimit < 0)
                        {
                            if (!taskManager.anyTask<TaskSlaughter>(animalType))
                            {
                                Animal animal = entityManager.findAnimalForSlaughter(animalType);
                                if (animal != null)
                                {
                                    taskManager.createEntityTask<TaskSlaughter>(animal);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void onGui()
        {
            // Draw alert overlay when in alert mode
            if (mState.AlertLevel == AlertLevel.Alert)
            {
                Color oldColor = GUI.color;
                // The alpha maps sin(fixedTime) from -1..1 to 0..1, so the overlay pulses with a
                // period of about 6.28 seconds.
                GUI.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01((Mathf.Sin(Time.fixedTime) + 1.0f) * 0.5f));
                GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), GlobalResources.getUiImage(UiImage.AlertOverlay));
                // Restores the previous colour so later GUI drawing is not tinted by the pulsing
                // alpha.
                GUI.color = oldColor;
            }
        }

        /// <summary>
        /// Welfare and prestige are refreshed before the migrant and trader timers, because those
        /// timers read both values through their factor methods.
        /// </summary>
        public void tick(float timeStep, float unscaledTimeStep)
        {
            updateDomesticAnimalSlaughter();
            updateWelfare();
            updatePrestige();
            updateMigrants(timeStep);
            updateTraders(timeStep);
            updateAlertSound(unscaledTimeStep);
            if (!hasAnyGameplayFlag(GameplayFlags.DisableFailureConditions))
            {
                checkGameOver();
            }
        }

        /// <summary>
        /// Welfare is the sum of three parts, each weighted by roughly a third. The first is the
        /// share of residents with no minimum stats. The second is the average clothing style per
        /// resident, capped at 1; after Prehistory the divisor doubles. The third is cooked edible
        /// resources per resident, capped at 1. Example in Prehistory: 10 residents, 8 with good
        /// stats, total style 5 and 20 food give 0.266 + 0.167 + 0.334, which is about 0.77. With
        /// no residents, welfare is 0.
        /// </summary>
        private void updateWelfare()
        {
            EntityManager entityManager = EntityManager.CurrentInstance;

            float welfare = 0.0f;

            List<Entity> residentEntities = entityManager.getTypeEntities<Resident>();
            if (residentEntities != null)
            {
                int residentEntityCount = residentEntities.Count;
                if (residentEntityCount > 0)
                {
                    int goodMinStatsResidentCount = 0;
                    int totalStyle = 0;
                    for (int i = 0; i < residentEntityCount; i++)
                    {
                        Resident resident = (Resident)residentEntities[i];

                        if (!resident.anyMinStats())
                        {
                            goodMinStatsResidentCount++;
                        }

                        Resource clothing = resident.findResource(EntityFlags.Clothing);
                        if (clothing != null)
                        {
                            totalStyle += clothing.getResourceType().getAttribute(ResourceAttribute.Style);
                        }
                    }
                    // Multiplying by 0.333f first makes the division floating point, so 8 of 10
                    // residents gives 0.2664 rather than an integer 0.
                    welfare += 0.333f * goodMinStatsResidentCount / residentEntityCount;

                    SuperEra superEra = KnowledgeManager.CurrentInstance.getSuperEra();
                    if (superEra == SuperEra.Prehistory)
                    {
                        welfare += 0.333f * Mathf.Clamp01((float)totalStyle / residentEntityCount);
                    }
                    else
                    {
                        welfare += 0.333f * Mathf.Clamp01((float)totalStyle / (residentEntityCount * 2));
                    }
                }
            }

            int residentCount = entityManager.getResidentCount();
            if (residentCount > 0)
            {
                int cookedFoodCount = entityManager.countEntitiesWithFlags<Resource>(EntityFlags.Cookable | EntityFlags.Edible);
                // This part uses getResidentCount rather than the Resident list counted above.
                welfare += 0.334f * Mathf.Clamp01((float)cookedFoodCount / residentCount);
            }

            mState.Welfare = welfare;
        }

        /// <summary>
        /// Prestige weights resident count (full at 300) by 0.4, structure prestige (full at 500)
        /// by 0.5, and era index over 5 by 0.1. For example, 150 residents, 250 structure prestige
        /// and era index 2 give 0.2 + 0.25 + 0.04 = 0.49.
        /// </summary>
        private void updatePrestige()
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            mState.Prestige = 0.0f;
            mState.Prestige += Mathf.Clamp01((float)entityManager.getResidentCount() / 300.0f) * 0.4f;
            mState.Prestige += Mathf.Clamp01((float)entityManager.countStructurePrestige() / 500.0f) * 0.5f;
            mState.Prestige += Mathf.Clamp01((int)KnowledgeManager.CurrentInstance.getEra() / 5.0f) * 0.1f;
        }

        private void updateMigrants(float timeStep)
        {
            if (mState.MaxMigrants > 0)
            {
                float migrationFactor = getMigrationFactor();
                // The countdown runs even without resident capacity, so the timer can go deep
                // negative and a group spawns as soon as capacity frees up. A migration factor of
                // 0 freezes the timer.
                mState.TimeToMigrants -= timeStep * migrationFactor;
                if (EntityManager.CurrentInstance.hasResidentCapacity())
                {
                    if (mState.TimeToMigrants < 0.0f)
                    {
                        // The timer resets to the full period; any overshoot below zero is
                        // dropped.
                        mState.TimeToMigrants = mState.MigrationPeriod.Value;
                        spawnMigrantGroup();
                    }
                }
            }
        }

        public float getPopulationMigrationFactor()
        {
            int residentCount = EntityManager.CurrentInstance.getResidentCount();
            if (residentCount > mState.MigrationDecreaseStartPopulation)
            {
                // With start 50 and halving 50, 150 residents give 1 / 2^(100/50) = 0.25.
                return 1.0f / Mathf.Pow(2.0f, (residentCount - mState.MigrationDecreaseStartPopulation) / (float)mState.MigrationDecreaseHalfingPopulation);
            }
            else
            {
                return 1.0f;
            }
        }

        public float getPopulationBirthFactor()
        {
            int residentCount = EntityManager.CurrentInstance.getResidentCount();
            if (residentCount > mState.BirthFactorStartPopulation)
            {
                // With start 150 and halving 100, 250 residents give 1 / 2^(100/100) = 0.5.
                return 1.0f / Mathf.Pow(2.0f, (residentCount - mState.BirthFactorStartPopulation) / (float)mState.BirthFactorHalfingPopulation);
            }
            else
            {
                return 1.0f;
            }

        }

        private void updateTraders(float timeStep)
        {
            float traderPeriod = mState.TraderPeriod.Value;
            if (traderPeriod > 0.0f)
            {
                float migrationFactor = 1.0f;
                // Unlike getMigrationFactor, this leaves out the population term. Welfare 0.6 and
                // prestige 0.5 give 1.0 × 1.5, so a 60-second period elapses in 40 seconds.
                migrationFactor *= getWelfareMigrationFactor();
                migrationFactor *= getPrestigeMigrationFactor();
                mState.TimeToTrader -= timeStep * migrationFactor;
                if (mState.TimeToTrader < 0.0f)
                {
                    mState.TimeToTrader = traderPeriod;
                    spawnTrader();
                }
            }
        }

        private void updateAlertSound(float timeStep)
        {
            if (mState.AlertLevel != AlertLevel.NoAlert)
            {
                // Uses the unscaled step passed from tick, so repeats follow real time rather than
                // the game's time step.
                mAlertSoundTimer += timeStep;
                if (mAlertSoundTimer > AudioList<AudioListGameUi>.Instance.AlertPeriod)
                {
                    mAlertSoundTimer = 0.0f;
                    SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.AlertRepeating, MeldeMex.AudioFlags.None, 1.0f);
                }
            }
        }

        private void checkGameOver()
        {
            // Checked every tick but skipped while any modal panel is open. Game over requires
            // zero living adult residents.
            if (!MeldeMex.GuiManager.Instance.anyModalPanels())
            {
                if (EntityManager.CurrentInstance.getAliveAdultResidentCount() == 0)
                {
                    GameGuiManager.CurrentInstance.showGameOverDialog();
                }
            }
        }

        public void spawnMigrantGroup()
        {
            RandomGenerator randomGenerator = RandomGenerator.Instance;
            Vector3 edgePosition = generateRandomEdgePosition();
            EntityManager em = EntityManager.CurrentInstance;
            // Free capacity subtracts pregnancies as well as living residents. For example,
            // capacity 20 with 14 alive and 2 pregnant leaves 4.
            int freeCapacity = (em.getHumanCapacity() - em.getAliveResidentCount()) - em.getPregnantHumanCount();
            if (freeCapacity > 0)
            {
                int maxMigrants = Mathf.Min(mState.MaxMigrants, freeCapacity);
                // The upper bound is exclusive, hence the +1. With MinMigrants 2, MaxMigrants 5
                // and free capacity 4, count falls in 2..4.
                int count = randomGenerator.range(mState.MinMigrants, maxMigrants + 1);
                HumanType humanType = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();
                for (int i = 0; i < count; i++)
                {
                    // Every member of the group lands near the same edge point, offset by a random
                    // flat vector scaled by 3.
                    Vector3 position = GameUtil.floorPosition(edgePosition + randomGenerator.rangeFlatVector(3.0f));
                    Quaternion rotation = Quaternion.Euler(0.0f, randomGenerator.range(0.0f, 360.0f), 0.0f);
                    // Age and gender use the inclusive enum ranges, which assumes the enums are
                    // contiguous from Young to Old and from 0 to Female.
                    Age age = (Age)randomGenerator.range((int)Age.Young, (int)Age.Old + 1);
                    Gender gender = (Gender)randomGenerator.range(0, (int)Gender.Female + 1);
                    em.createEntity<Migrant>(humanType, new EntityParameters(position, rotation, age, gender, null));
                }
                // The extra adult female is considered only when room remains after the group.
                if (freeCapacity > count)
                {
                    float femaleAdultRatio = (float)em.getResidentCount(Gender.Female, Age.Adult) / em.getResidentCount();
                    if (femaleAdultRatio < MinAdultFemaleRatio)
                    {
                        Vector3 position = GameUtil.floorPosition(edgePosition + randomGenerator.rangeFlatVector(3.0f));
                        Quaternion rotation = Quaternion.Euler(0.0f, randomGenerator.range(0.0f, 360.0f), 0.0f);
                        em.createEntity<Migrant>(humanType, new EntityParameters(position, rotation, Age.Adult, Gender.Female, null));
                        count++;
                    }
                }
                // The stat includes the extra female when one was added.
                GameStatsManager.CurrentInstance.incrementStat(GameStat.MigrantsArrived, count);
            }
        }

        public void spawnTrader()
        {
            Vector3 position = generateRandomEdgePosition();
            spawnTrader(position);
        }

        /// <summary>
        /// Bronze to Iron traders pull a sledge. Classical traders lead a random
        /// draught animal hitched to a cart. Other eras come on foot. Half the time a second trader
        /// follows within 2 units, linked to the first.
        /// </summary>
        private void spawnTrader(Vector3 position)
        {
            Era era = KnowledgeManager.CurrentInstance.getEra();

            EntityManager em = EntityManager.CurrentInstance;
            HumanType humanType = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();

            EntityParameters traderParameters = new EntityParameters(position, default(Quaternion), Age.Adult,
                RandomGenerator.Instance.randomBool() ? Gender.Male : Gender.Female, null);
            Trader trader = em.createEntityOnFloor<Trader>(humanType, traderParameters);

            if (era >= Era.Bronze && era <= Era.Iron)
            {
                // Transports and draught animals are created on the Neutral team, while the trader
                // uses the parameters built above.
                EntityParameters transportParameters = new EntityParameters(position, default(Quaternion), Team.Neutral);
                Transport sledge = em.createEntityOnFloor<Transport>(EntityTypeConstants.CurrentInstance.getSledgeType(), transportParameters);
                sledge.setLoadVisible(true);
                trader.attach(sledge);
            }
            else if (era >= Era.Classical)
            {
                EntityParameters transportParameters = new EntityParameters(position, default(Quaternion), Team.Neutral);
                Transport cart = em.createEntityOnFloor<Transport>(EntityTypeConstants.CurrentInstance.getCartType(), transportParameters);
                List<AnimalType> draughts = EntityTypeManager.CurrentInstance.findTagged<AnimalType>(EntityFlags.Draught);
                // The draught type is picked uniformly from all types tagged Draught, since range
                // excludes draughts.Count.
                AnimalType animalType = draughts[RandomGenerator.Instance.range(0, draughts.Count)];
                EntityParameters draughtParameters = new EntityParameters(position, default(Quaternion), Team.Neutral);
                draughtParameters.setAge(RandomGenerator.Instance.randomBool() ? Age.Adult : Age.Old);
                Animal draught = em.createEntityOnFloor<Animal>(animalType, draughtParameters);
                cart.setLoadVisible(true);
                // Forms the chain trader → draught animal → cart.
                trader.attach(draught);
                draught.attach(cart);
            }

            if (RandomGenerator.Instance.randomBool())
            {
                // The follower reuses the leader's parameters with only the position moved, so it
                // always has the same gender as the leader.
                traderParameters.setPosition(traderParameters.getPosition() + RandomGenerator.Instance.rangeFlatVector(2.0f));
                Trader followerTrader = em.createEntityOnFloor<Trader>(humanType, traderParameters);
                followerTrader.setParentTrader(trader);
            }
        }

        /// <summary>
        /// Picks a random point inside the terrain inset by 256 units. A coin flip then chooses x
        /// or z, and that coordinate snaps to whichever inset edge is nearer. For a 2048-wide
        /// world, x = 700 becomes 256 because it lies below 1024. The nearest dry navigation node
        /// is used, plus a small random flat offset.
        /// </summary>
        public static Vector3 generateRandomEdgePosition()
        {
            RandomGenerator randomGenerator = RandomGenerator.Instance;

            Vector3 worldSize = TerrainManager.CurrentInstance.getTerrainSize();
            float margin = 256.0f;
            float x = randomGenerator.range(margin, worldSize.x - margin);
            float z = randomGenerator.range(margin, worldSize.z - margin);
            if (randomGenerator.range(0, 2) == 0)
            {
                x = x < (worldSize.x * 0.5f) ? margin : (worldSize.x - margin);
            }
            else
            {
                z = z < (worldSize.z * 0.5f) ? margin : (worldSize.z - margin);
            }
            NavigationNode node = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(new Vector3(x, 0.0f, z));
            return node.getPosition() + RandomGenerator.Instance.rangeFlatVector(1.0f);
        }

        /// <summary>
        /// Counts tradeable resource entities one by one, grouped by type. Only types with a
        /// positive trade value are scanned.
        /// </summary>
        public EntityAmounts calculateTradeableProducts()
        {
            EntityAmounts entityAmounts = new EntityAmounts();
            List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
            int resourceTypeCount = resourceTypes.Count;
            for (int k = 0; k < resourceTypeCount; k++)
            {
                ResourceType resourceType = (ResourceType)resourceTypes[k];
                if (resourceType.getTradeValue() > 0)
                {
                    List<Entity> typeEntities = EntityManager.CurrentInstance.getTypeEntities(resourceType);
                    if (typeEntities != null)
                    {
                        int typeEntityCount = typeEntities.Count;
                        for (int i = 0; i < typeEntityCount; i++)
                        {
                            Resource resource = (Resource)typeEntities[i];
                            if (resource.isTradeable())
                            {
                                entityAmounts.add(resource.getEntityType(), 1);
                            }
                        }
                    }
                }
            }

            return entityAmounts;
        }

        public void performTrade(Trader trader, EntityAmounts traderTrade, EntityAmounts settlementTrade)
        {
            // The trader's goods are generated at the trader's position with animals as adults.
            // The settlement's goods are destroyed relative to that same position.
            EntityManager.CurrentInstance.generateEntities(traderTrade, trader.getPosition(), GenerationFlags.AdultAnimals);
            EntityManager.CurrentInstance.destroyTradedResources(settlementTrade, trader.getPosition());
            SfxPlayer.Instance.play3D(trader.getDoneVoice(), trader.getPosition(), MeldeMex.AudioFlags.None, 1.0f);
        }

        /// <summary>
        /// A step function of welfare: below 0.25 gives 0, which halts migrant and trader
        /// countdowns; 0.25–0.5 gives 0.5; 0.5–0.75 gives 1; and 0.75 or above gives 1.5.
        /// </summary>
        private float getWelfareMigrationFactor()
        {
            if (mState.Welfare < 0.25f)
            {
                return 0.0f;
            }
            else if (mState.Welfare < 0.50f)
            {
                return 0.5f;
            }
            else if (mState.Welfare < 0.75f)
            {
                return 1.0f;
            }
            else
            {
                return 1.5f;
            }
        }

        /// <summary>
        /// Uses the same thresholds as the migration factor, but the top step is 1.25 instead of
        /// 1.5.
        /// </summary>
        private float getWelfareBirthFactor()
        {
            if (mState.Welfare < 0.25f)
            {
                return 0.0f;
            }
            else if (mState.Welfare < 0.50f)
            {
                return 0.5f;
            }
            else if (mState.Welfare < 0.75f)
            {
                return 1.0f;
            }
            else
            {
                return 1.25f;
            }
        }

        private float getPrestigeMigrationFactor()
        {
            return 1.0f + mState.Prestige;
        }

        public float getWelfare()
        {
            return mState.Welfare;
        }

        public float getPrestige()
        {
            return mState.Prestige;
        }

        public AlertLevel getAlertLevel()
        {
            return mState.AlertLevel;
        }

        public void setAlertLevel(AlertLevel alertLevel)
        {
            mState.AlertLevel = alertLevel;
            if (mState.AlertLevel != AlertLevel.NoAlert)
            {
                // The start sound plays on every call with a non-NoAlert level, even if the level
                // has not changed.
                SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.AlertStart, MeldeMex.AudioFlags.None, 1.0f);
            }

            // Make all residents idle so they don't stay on something transient like a cooking fire.
            List<Entity> residents = EntityManager.CurrentInstance.getTypeEntities<Resident>();
            int residentCount = residents.Count;
            for (int i = 0; i < residentCount; i++)
            {
                Resident resident = (Resident)residents[i];
                // Every resident loses its task, including inactive or dead ones. Only active
                // living residents drop heavy items and transport and go idle.
                resident.clearTask();
                if (resident.isActive() && resident.isAlive())
                {
                    resident.dropHeavyItemsAndTransport();
                    resident.setIdle(AnimationType.Count, 0.0f);
                }
            }

            // Must run after alertLevel is stored. Only Alert produces positions; every other
            // level clears them.
            updateCombatPositions(alertLevel);

            // Resetting the timer makes the first repeat wait a full AlertPeriod after the start
            // sound.
            mAlertSoundTimer = 0.0f;
        }

        private void updateCombatPositions(AlertLevel alertLevel)
        {
            if (alertLevel == AlertLevel.Alert)
            {
                Vector3 settlementPosition = getSettlementPositon();

                List<Vector3> combatPositions = new List<Vector3>(16);
                List<EntityType> gateTypes = EntityTypeManager.CurrentInstance.getFlaggedEntityTypes(EntityFlags.Gate);
                for (int i = 0; i < gateTypes.Count; i++)
                {
                    List<Entity> gateEntities = EntityManager.CurrentInstance.getTypeEntities(gateTypes[i]);
                    if (gateEntities != null)
                    {
                        int gateEntityCount = gateEntities.Count;
                        for (int j = 0; j < gateEntityCount; j++)
                        {
                            Structure gate = (Structure)gateEntities[j];
                            Vector3 gateToCenter = settlementPosition - gate.getPosition();
                            // The sign picks the side of the gate facing the settlement position.
                            // With a gate facing +x and the centre on the -x side, the point lies
                            // 4.5 units toward -x. Unity's Mathf.Sign returns 1 for 0, so a
                            // perpendicular centre uses the +direction side.
                            float gateDot = Mathf.Sign(Vector3.Dot(gate.getDirection(), gateToCenter));
                            combatPositions.Add(gate.getPosition() + gateDot * gate.getDirection() * 4.5f);
                        }
                    }
                }

                // If this is a location with no walls, create a combat position just outside each shelter
                if (combatPositions.Count == 0)
                {
                    List<EntityType> shelterTypes = EntityTypeManager.CurrentInstance.getFlaggedEntityTypes(EntityFlags.Restplace);
                    for (int i = 0; i < shelterTypes.Count; i++)
                    {
                        List<Entity> shelterEntities = EntityManager.CurrentInstance.getTypeEntities(shelterTypes[i]);
                        if (shelterEntities != null)
                        {
                            int shelterEntityCount = shelterEntities.Count;
                            for (int j = 0; j < shelterEntityCount; j++)
                            {
                                Structure shelter = (Structure)shelterEntities[j];
                                // Each shelter's point lies along its facing, at its minimum half
                                // size plus 2 units from its position.
                                combatPositions.Add(shelter.getPosition() + (shelter.getDirection() * (shelter.getMinHalfSize() + 2.0f)));
                            }
                        }
                    }
                }

                mState.CombatPositions = combatPositions.ToArray();
            }
            else
            {
                mState.CombatPositions = null;
            }
        }

        /// <summary>
        /// Returns null when there are no combat positions, for example outside Alert. Squared
        /// distances avoid square roots, and ties keep the earlier entry.
        /// </summary>
        public Vector3? findNearestCombatPosition(Vector3 position)
        {
            Vector3? bestPosition = null;
            float bestSquareDistance = float.MaxValue;
            if (mState.CombatPositions != null)
            {
                int combatPositionCount = mState.CombatPositions.Length;
                for (int i = 0; i < combatPositionCount; i++)
                {
                    float squareDistance = (mState.CombatPositions[i] - position).sqrMagnitude;
                    if (squareDistance < bestSquareDistance)
                    {
                        bestSquareDistance = squareDistance;
                        bestPosition = mState.CombatPositions[i];
                    }
                }
            }
            return bestPosition;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        /// <summary>
        /// Falls back from the first structure, to the first resident, to the terrain centre.
        /// </summary>
        public Vector3 getSettlementPositon()
        {
            Structure structure = EntityManager.CurrentInstance.getFirstEntity<Structure>();
            if (structure != null)
            {
                return structure.getPosition();
            }
            else
            {
                Resident resident = EntityManager.CurrentInstance.getFirstEntity<Resident>();
                if (resident != null)
                {
                    return resident.getPosition();
                }
                else
                {
                    return TerrainManager.CurrentInstance.getTerrainSize() * 0.5f;
                }
            }
        }

        public string getSettlementName()
        {
            return mState.SettlementName;
        }

        public void setGatesOpen(bool open)
        {
            List<Entity> structures = EntityManager.CurrentInstance.getTypeEntities<Structure>();
            int count = structures.Count;
            for (int i = 0; i < count; i++)
            {
                Structure structure = (Structure)structures[i];
                // Scans every structure and acts only on those flagged as gates.
                if (structure.hasAnyFlag(EntityFlags.Gate))
                {
                    structure.setOpen(open);
                }
            }
        }

        public void setMigrationParameters(int min, int max, TimeValue period,
            int decreaseStartPopulation, int decreaseHalfingPopulation)
        {
            mState.MinMigrants = min;
            mState.MaxMigrants = max;
            mState.MigrationPeriod = period;
            // The countdown restarts only when it is exactly 0, so a running timer, such as one
            // restored from a save, keeps going. A new period then applies after the next spawn. A
            // MaxMigrants of 0 disables migration in updateMigrants.
            if (mState.TimeToMigrants == 0.0f)
            {
                mState.TimeToMigrants = period.Value;
            }
            mState.MigrationDecreaseStartPopulation = decreaseStartPopulation;
            mState.MigrationDecreaseHalfingPopulation = decreaseHalfingPopulation;
        }

        public void setBirthParamaters(int chanceFactorStartPopulation, int chanceFactorHalfingPopulation)
        {
            mState.BirthFactorStartPopulation = chanceFactorStartPopulation;
            mState.BirthFactorHalfingPopulation = chanceFactorHalfingPopulation;
        }

        public void setTraderPeriod(TimeValue period)
        {
            mState.TraderPeriod = period;
            // Follows the same rule as migration: an already running countdown is kept. A period
            // of 0 or less disables traders.
            if (mState.TimeToTrader == 0.0f)
            {
                mState.TimeToTrader = period.Value;
            }
        }

        public void setGameplayFlags(GameplayFlags gameplayFlags, AnimalType controllableAnimal = null)
        {
            mState.GameplayFlags = gameplayFlags;
            // Omitting controllableAnimal stores null, which clears any earlier animal.
            mState.ControllableAnimal.Value = controllableAnimal;
        }

        public bool hasAnyGameplayFlag(GameplayFlags flags)
        {
            // True if at least one of the given bits is set, not all of them.
            return (mState.GameplayFlags & flags) != GameplayFlags.None;
        }

        public AnimalType getControllableAnimal()
        {
            return mState.ControllableAnimal.Value;
        }

        public float getMigrationFactor()
        {
            // The three factors multiply. For example, population 1.0, prestige 1.49 and welfare
            // 1.5 give about 2.24, so the countdown runs 2.24 times faster.
            return getPopulationMigrationFactor() * getPrestigeMigrationFactor() * getWelfareMigrationFactor();
        }

        public float getBirthFactor()
        {
            // Prestige plays no part in births, only resident count and welfare.
            return getPopulationBirthFactor() * getWelfareBirthFactor();
        }
    }
}
