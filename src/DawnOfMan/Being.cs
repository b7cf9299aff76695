/*
 * Simulates the living creatures of the world (people and animals): their vital stats, life cycle,
 * combat bookkeeping and movement orders. Each being keeps its persistent data in a BeingSaveState
 * and hands the current behaviour to one BeingState object. setState swaps that object after
 * checking that the being and its target allow it. The per-tick update passes time to the state
 * first, then decays stats, prunes attackers, ages the being and runs disease timers. Birth and
 * death are driven by countdowns. yearTick and onSeasonStart start those countdowns, and tick
 * counts them down and acts when they expire. initState must run before init, because init uses
 * the behaviour state that initState creates.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Base class for living entities. Subclasses supply cold protection, efficiency, combat
    /// distance and subtitle text, and may override the pregnancy, shelter, AI rule and prop hooks,
    /// which default to doing nothing or to false.
    /// </summary>
    public abstract class Being : PhysicalEntity
    {
        /// <summary>
        /// Text returned by getSubtitle; subclasses fill it in updateSubtitle, which switchAge
        /// calls after every age change.
        /// </summary>
        protected string mSubtitle = null;

        /// <summary>
        /// Speeds and stamina time are worked out in init from the being type and current age. They
        /// live outside BeingSaveState, so they are rebuilt on every init rather than saved.
        /// </summary>
        private float mMoveSpeed = 0f;
        private float mSprintSpeed = 0f;
        private float mStaminaTime = 0;

        /// <summary>
        /// Stat handles created in the constructor. Other code checks them for null and for
        /// isEnabled before use, so a stat that exists may still be switched off.
        /// </summary>
        protected Stat mHydration;
        protected Stat mNutrition;

        protected Stat mHealth;
        protected Stat mTemperature;
        protected Stat mStamina;
        /// <summary>
        /// Rule set fetched from the EntityManager in init; runAi, getAiRule and findAiRule all
        /// read it.
        /// </summary>
        private AiRuleList mAiRules = null;

        /// <summary>
        /// Used as the action distance by two of the goAttack overloads.
        /// </summary>
        protected const float AlertTime = 30f;
        /// <summary>
        /// Name of the helper child object that calculateBoundingVolume looks up under a bone, or
        /// creates there, so repeated calls reuse one anchor.
        /// </summary>
        protected const string BoundingVolumeAnchorName = "BoundingVolumeAnchor";

        public abstract int getColdProtection();
        public abstract float getEfficiencyRatio();
        public abstract void updateSubtitle();
        public abstract float getCombatDistance();

        protected BeingSaveState mBeingSaveState = new BeingSaveState();

        /// <summary>
        /// Hooks this being's save state into the physical-entity save state as its derived state,
        /// then registers the five stats. Stamina is given WarningSign.Count, the value
        /// calculateWarningSign treats as no warning, so low stamina never raises a warning icon.
        /// </summary>
        public Being()
        {
            mPhysicalEntitySaveState.DerivedState = mBeingSaveState;
            mHealth = addStat(StatType.Health, Icon.Health, WarningSign.Health);
            mNutrition = addStat(StatType.Nutrition, Icon.Food, WarningSign.Nutrition);
            mHydration = addStat(StatType.Hydration, Icon.Water, WarningSign.Hydration);
            mTemperature = addStat(StatType.Temperature, Icon.Temperature, WarningSign.Temperature);
            mStamina = addStat(StatType.Stamina, Icon.Stamina, WarningSign.Count);
        }

        /// <summary>
        /// Everything about a being that must persist. Zero in TimeToBirth or TimeToDeath means no
        /// countdown is running. TimeSinceBlock uses -1 to mean never blocked. Condition and
        /// ConditionTimer describe an active illness, and DelayedCondition with ConditionDelay
        /// describe one waiting to start.
        /// </summary>
        public class BeingSaveState
        {
            public Age Age;
            public Gender Gender;
            public EntityAmounts ExtractableResources;
            public BeingState BeingState;
            public object DerivedState; // For serialization

            /// <summary>
            /// Beings that have hit this one. The list is created lazily by addAttacker, trimmed
            /// one entry at a time by updateAttackers, and set to null every tick once the being is
            /// dead.
            /// </summary>
            public EntityList<Being> Attackers;

            public float TimeToBirth = 0f;
            public float TimeToDeath = 0f;

            public int YearsOld = 0;
            public float WanderTime = 0f;

            public bool BirthPending = false;
            public bool Alive = true;

            /// <summary>
            /// Starts at -1. setBlocked sets it to 0, after which tick adds each time step, and
            /// wasBlockedRecently is true while it lies between 0 and 4.
            /// </summary>
            public float TimeSinceBlock = -1f;

            public Condition Condition = Condition.None;
            public float ConditionTimer = 0f;

            public Condition DelayedCondition = Condition.None;
            public float ConditionDelay = 0f;
        }

        /// <summary>
        /// Chooses age and gender before the base initialisation runs, then starts the being idle
        /// with a random wander delay.
        /// </summary>
        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            RandomGenerator random = Singleton<RandomGenerator>.Instance;

            // Some entities are not set to an specific age when initialized. Usually this is the case because the age is
            // random. In this case 'age' is not a safe check for maturity
            mBeingSaveState.YearsOld = parameters.getYearsOld();

            // A positive age in years decides the age band through the being type; otherwise the
            // parameters supply a band directly.
            if (mBeingSaveState.YearsOld > 0)
                mBeingSaveState.Age = ((BeingType) entityType).getAge(mBeingSaveState.YearsOld);
            else
            {
                Age age = parameters.getAge();
                // Age.Count is the "pick one" value. A draw of 0–2 gives Young, 3–4 gives Adult,
                // and anything higher gives Old, so young beings are the most likely result.
                if (age == Age.Count)
                {
                    int ageIndex = random.range(0, 6);
                    if (ageIndex <= 2)
                        age = Age.Young;
                    else if (ageIndex <= 4)
                        age = Age.Adult;
                    else
                        age = Age.Old;
                }

                mBeingSaveState.Age = age;
            }

            Gender genderParameter = parameters.getGender();
            // Gender.Count is the "pick one" value. Draws below the type's female ratio give
            // Female. For example, with a ratio of 3 the draw comes from range(4), and only draws
            // of 0, 1 and 2 make a female.
            if (genderParameter == Gender.Count)
            {
                BeingType beingType = (BeingType) entityType;
                int femaleRatio = beingType.getFemaleRatio();
                if (random.range(femaleRatio + 1) < femaleRatio)
                    genderParameter = Gender.Female;
                else
                    genderParameter = Gender.Male;
            }

            mBeingSaveState.Gender = genderParameter;

            base.initState(entityId, entityType, parameters);

            // Every being starts idle. init later binds this state to the being, so initState has
            // to come first.
            mBeingSaveState.BeingState = BeingStateIdle.create();

            // A first wander delay of 0–25 spreads out when freshly created beings start
            // wandering; tick counts it down only while the being is idle.
            mBeingSaveState.WanderTime = Singleton<RandomGenerator>.Instance.range(0f, 25f);
        }

        /// <summary>
        /// The rule list is fetched before base.init, and the saved behaviour state is bound after
        /// it. Age then scales the type's speeds. For example, a sprint speed of 6 becomes 3.996
        /// for a young being and 4.5 for an old one. A stamina time of 10 becomes 5 when young and
        /// 7.5 when old. Walking speed is never scaled.
        /// </summary>
        public override void init()
        {
            mAiRules = TransientSingleton<EntityManager>.CurrentInstance.getAiRules(this);

            base.init();

            mBeingSaveState.BeingState.init(this);

            BeingType beingType = getBeingType();
            mMoveSpeed = beingType.getMoveSpeed();
            mSprintSpeed = beingType.getSprintSpeed();

            if (mBeingSaveState.Age == Age.Young)
                mSprintSpeed *= 0.666f;

            if (mBeingSaveState.Age == Age.Old)
                mSprintSpeed *= 0.75f;

            mStaminaTime = beingType.getStaminaTime();

            if (mBeingSaveState.Age == Age.Young)
                mStaminaTime *= 0.5f;

            if (mBeingSaveState.Age == Age.Old)
                mStaminaTime *= 0.75f;
        }

        /// <summary>
        /// Per-frame update; only the behaviour state gets it, while the life simulation runs in
        /// tick.
        /// </summary>
        public override void update(float timeStep)
        {
            base.update(timeStep);

            mBeingSaveState.BeingState.update(timeStep);
        }

        /// <summary>
        /// Order matters here. The behaviour state ticks first and may kill the being; the life
        /// updates then run only if it is still alive. Within those, stats come before conditions,
        /// so health drained by an illness in this tick is judged for death in the next tick. A
        /// dead being drops its attacker list every tick.
        /// </summary>
        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            mBeingSaveState.BeingState.tick(timeStep);

            if (mBeingSaveState.TimeSinceBlock != -1f)
                mBeingSaveState.TimeSinceBlock += timeStep;

            if (isAlive())
            {
                if (mBeingSaveState.BeingState is BeingStateIdle)
                {
                    // Wander time only drains while idle, so a being that is busy keeps its
                    // remaining delay.
                    mBeingSaveState.WanderTime -= timeStep;
                }

                updateStats(timeStep);
                updateAttackers(timeStep);
                // Only player-team beings age (see doesAge), so wild animals never give birth or
                // die of old age through this path.
                if (doesAge())
                    updateAging(timeStep);
                updateConditions(timeStep);
            }
            else
            {
                mBeingSaveState.Attackers = null;
            }
        }

        private void updateAging(float timeStep)
        {
            if (!isAlive())
                return; // updateAging could kill, no further tasks need to be done if otherwise

            // The gestation countdown turns into BirthPending when it reaches zero. The flag stays
            // set, and birth is retried every tick until canGiveBirth allows it.
            if (mBeingSaveState.TimeToBirth > 0f)
            {
                mBeingSaveState.TimeToBirth -= timeStep;
                if (mBeingSaveState.TimeToBirth <= 0f)
                {
                    mBeingSaveState.TimeToBirth = 0f;
                    mBeingSaveState.BirthPending = true;
                }
            }

            if (mBeingSaveState.BirthPending)
            {
                if (canGiveBirth())
                    doBirth();
            }

            // The old-age countdown pauses while swimming, so a being never dies of old age in
            // water.
            if (!isSwimming())
            {
                if (mBeingSaveState.TimeToDeath > 0f)
                {
                    mBeingSaveState.TimeToDeath -= timeStep;
                    if (mBeingSaveState.TimeToDeath <= 0f)
                    {
                        mBeingSaveState.TimeToDeath = 0f;
                        triggerDeath(DeathType.OldAge);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the pending flag before spawning the offspring. The number of young is drawn
        /// between the type's minimum and maximum offspring, with the maximum passed as max+1 so it
        /// can be reached. Each newborn is created Young at the parent's position, using the
        /// parent's class and entity type.
        /// </summary>
        private void doBirth()
        {
            mBeingSaveState.BirthPending = false;

            BeingType beingType = getBeingType();

            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            int min = beingType.getMinOffspring();
            int max = beingType.getMaxOffspring() + 1;
            int newEntities = Singleton<RandomGenerator>.Instance.range(min, max);
            for (int i = 0; i < newEntities; i++)
            {
                EntityParameters parameters = new EntityParameters(getPosition(), default(Quaternion), Age.Young);
                PhysicalEntity newEntity = entityManager.createEntityOnFloor(GetType(), getEntityType(), parameters);
                // Newborn residents are reported to the knowledge manager and counted in the
                // human-birth statistic.
                if (newEntity is Resident)
                {
                    TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResident((Resident) newEntity);
                    TransientSingleton<GameStatsManager>.CurrentInstance.incrementStat(GameStat.HumanBirths, 1);
                }

                // Commensal beings are born silently. Humans get a fixed message, and other beings
                // get a message with the parent's name appended.
                if (!hasAnyFlag(EntityFlags.Commensal))
                {
                    string message;
                    if (this is Human)
                        message = StringList.get("message_new_human_birth");
                    else
                        message = StringList.get("message_new_animal_birth") + ": " + getName();

                    TransientSingleton<MessageLog>.CurrentInstance.add(message, newEntity.getIcon(),
                        null, newEntity, MessageFlags.Condensable);
                }
            }
        }

        /// <summary>
        /// Accepts only Disease and Infection. Any other value, including Condition.None, throws
        /// before the state changes. The log message is sent first, then the condition is stored
        /// with a random duration of ConditionTime ± ConditionTimeVariance.
        /// </summary>
        public void setCondition(Condition condition)
        {
            MessageLog messageLog = TransientSingleton<MessageLog>.CurrentInstance;
            switch (condition)
            {
                case Condition.Disease:
                    messageLog.add(StringList.get("message_disease", getName()),
                        GlobalResources.getIcon(Icon.Disease), getIcon(), this, MessageFlags.Negative | MessageFlags.Condensable);
                    break;
                case Condition.Infection:
                    messageLog.add(StringList.get("message_infection", getName()),
                        GlobalResources.getIcon(Icon.Infection), getIcon(), this, MessageFlags.Negative);
                    break;
                default:
                    throw new System.Exception("Invalid flag for condition: " + condition);
            }

            mBeingSaveState.Condition = condition;
            mBeingSaveState.ConditionTimer = Singleton<RandomGenerator>.Instance.range(GameplayConstants.ConditionTime - GameplayConstants.ConditionTimeVariance, GameplayConstants.ConditionTime + GameplayConstants.ConditionTimeVariance);
        }

        /// <summary>
        /// Queues a condition to start after GameplayConstants.ConditionDelay; updateConditions
        /// applies it through setCondition, so the value must be Disease or Infection.
        /// </summary>
        public void setDelayedCondition(Condition condition)
        {
            mBeingSaveState.DelayedCondition = condition;
            mBeingSaveState.ConditionDelay = GameplayConstants.ConditionDelay;
        }

        public bool hasCondition()
        {
            return mBeingSaveState.Condition != Condition.None;
        }

        /// <summary>
        /// Runs two independent timers. When the delay counter crosses zero it fires the queued
        /// condition once; afterwards the counter sits at or below zero and never fires again.
        /// While the illness timer is positive, health drains by timeStep/600 (0.0016666667 per
        /// unit of time), so a step of 6 takes 0.01. When the timer runs out the condition clears.
        /// The drain alone does not kill; death is decided in updateStats.
        /// </summary>
        private void updateConditions(float timeStep)
        {
            if (!isAlive())
                return;

            if (mBeingSaveState.ConditionDelay > 0f)
            {
                mBeingSaveState.ConditionDelay -= timeStep;
                if (mBeingSaveState.ConditionDelay <= 0f)
                    setCondition(mBeingSaveState.DelayedCondition);
            }

            if (mBeingSaveState.ConditionTimer > 0f)
            {
                getHealth().decay(timeStep * 0.0016666667f);
                mBeingSaveState.ConditionTimer -= timeStep;
                if (mBeingSaveState.ConditionTimer <= 0f)
                    mBeingSaveState.Condition = Condition.None;
            }
        }

        /// <summary>
        /// Moves the being up at most one age band per call (Young to Adult, or Adult to Old), and
        /// only while active. A being that is far past both thresholds needs two calls to become
        /// Old.
        /// </summary>
        public void checkAgeSwitch()
        {
            if (isActive())
            {
                if (mBeingSaveState.YearsOld >= getBeingType().getAdultYearsOld() && mBeingSaveState.Age == Age.Young)
                {
                    switchAge(Age.Adult);
                }
                else if (mBeingSaveState.YearsOld >= getBeingType().getOldYearsOld() && mBeingSaveState.Age == Age.Adult)
                {
                    switchAge(Age.Old);
                }
            }
        }

        /// <summary>
        /// Sets the years to the adult threshold so that later checkAgeSwitch calls agree with the
        /// forced band.
        /// </summary>
        public void forceAdult()
        {
            mBeingSaveState.YearsOld = getBeingType().getAdultYearsOld();
            switchAge(Age.Adult);
        }

        /// <summary>
        /// After changing the band and calling rectivate, storage slots are rebuilt for the new
        /// age. Items are pulled out into a list first, the slots are recreated, and each item is
        /// stored again with SlotType.Count, then the subtitle is refreshed.
        /// </summary>
        private void switchAge(Age newAge)
        {
            mBeingSaveState.Age = newAge;
            rectivate();

            if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                List<PhysicalEntity> storedItems = new List<PhysicalEntity>();
                dropAllItems(storedItems);
                mPhysicalEntitySaveState.SlotStorage.recreateSlots(getSlotDefinitions(), getBeingType().getStorageRestrictions());
                for (int i = 0; i < storedItems.Count; i++)
                    storeItem(storedItems[i], SlotType.Count);
            }

            updateSubtitle();
        }

        /// <summary>
        /// Adds biological years once per game year. Past the type's death age, each year has a
        /// chance to start an old-age countdown of up to one year, which updateAging then counts
        /// down. A later yearTick can overwrite a countdown that is already running.
        /// </summary>
        public override void yearTick()
        {
            if (doesAge())
            {
                RandomGenerator random = Singleton<RandomGenerator>.Instance;

                mBeingSaveState.YearsOld += GameplayConstants.BiologicalYearsPerYear;

                BeingType beingType = getBeingType();
                if (mBeingSaveState.YearsOld > beingType.getDeathYearsOld())
                {
                    if (random.randomBool(beingType.getOldDeathChance()))
                        mBeingSaveState.TimeToDeath = random.range(0f, GameplayConstants.YearTime);
                }
            }
        }

        /// <summary>
        /// The entity id spreads breeding across the year. With 4 seasons, id 10 gives 10 % 4 = 2,
        /// so that being can only conceive at the start of the season with index 2. Only an adult
        /// female whose type has a fertile male can conceive, and then only if the chance roll
        /// passes; gestation is the type's value scaled by a random factor of 0.9–1.1.
        /// </summary>
        public override void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
        {
            base.onSeasonStart(season, previousSeason);

            if (canGetPregnant())
            {
                RandomGenerator random = Singleton<RandomGenerator>.Instance;
                int seasonIndex = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonIndex(season.Id);
                int seasonCount = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonCount();
                if (getId() % seasonCount == seasonIndex) // We use the id to distribute pregnancies across seasons
                {
                    if (mBeingSaveState.Gender == Gender.Female && mBeingSaveState.Age == Age.Adult)
                    {
                        if (TransientSingleton<EntityManager>.CurrentInstance.anyFertileMales(getBeingType()))
                        {
                            if (random.randomBool(getPregnancyChance()))
                            {
                                mBeingSaveState.TimeToBirth =
                                    getBeingType().getGestationTime().Value * random.range(0.9f, 1.1f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change the chance; the default reads it from the being type.
        /// </summary>
        protected virtual float getPregnancyChance()
        {
            return getBeingType().getPregnancyChance();
        }

        /// <summary>
        /// Food and water decay by timeStep divided by the type's decay time. For example, with a
        /// decay time of 600 and a step of 1, each loses 1/600 per tick. Player-team beings lose
        /// them at half speed while the settlement is on alert. Stamina recovers at a fixed rate
        /// except while sprinting.
        /// </summary>
        private void updateStats(float timeStep)
        {
            if (canDecayStats())
            {
                float alertMultiplier = 1f;
                SettlementManager settlementManager = TransientSingleton<SettlementManager>.CurrentInstance;
                if (settlementManager.getAlertLevel() == AlertLevel.Alert && getTeam() == Team.Player)
                    alertMultiplier = 0.5f;

                if (mNutrition != null && mNutrition.isEnabled())
                    mNutrition.decay(alertMultiplier * timeStep / getBeingType().getNutritionDecayTime());

                if (mHydration != null && mHydration.isEnabled())
                    mHydration.decay(alertMultiplier * timeStep / getBeingType().getHydrationDecayTime());
            }

            if (mStamina != null && mStamina.isEnabled())
            {
                if (!isSprinting())
                    mStamina.increase(timeStep / GameplayConstants.StaminaRecoveryTime);
            }

            // Body temperature moves toward a target. The target is the weather temperature plus
            // 7.5 per point of cold protection, plus 15 indoors and another 15 if that structure
            // has a fire, or plus 15 when cooking outdoors. The target is then compared with 15.
            // For example, weather 0 with protection 1 gives 7.5 outdoors: the gap is -7.5, so the
            // stat decays by 0.0075. The same being indoors gets 22.5: the gap is +7.5, so the
            // stat rises by 0.075. These amounts are applied per call and are not scaled by
            // timeStep.
            if (mTemperature != null && mTemperature.isEnabled())
            {
                SeasonManager weatherManager = TransientSingleton<SeasonManager>.CurrentInstance;
                float temperature = weatherManager.getTemperature();
                float targetTemperature = temperature + getColdProtection() * 7.5f;
                Structure structure = getParentStructure();
                if (structure != null)
                {
                    targetTemperature += 15f;
                    if (structure.isFireActive())
                        targetTemperature += 15f;
                }
                else if (mBeingSaveState.BeingState is BeingStateCooking)
                    targetTemperature += 15f;
                float gap = targetTemperature - 15f;
                // Inside a structure the gap is raised to at least 1, so sheltered beings always
                // warm up, however cold the weather.
                if (structure != null && gap < 1f)
                    gap = 1f;

                if (gap > 0)
                    mTemperature.increase(gap * 0.01f);
                else
                    mTemperature.decay(-gap * 0.001f);
            }

            if (isAlive())
            {
                // At minimum health the death cause is chosen in this priority: infection,
                // disease, hypothermia, starvation, dehydration. No death happens while swimming
                // or while subclasses stop stat decay.
                if (mHealth.isMin() && !isSwimming() && canDecayStats())
                {
                    DeathType deathType = DeathType.Generic;
                    if (mBeingSaveState.Condition == Condition.Infection)
                        deathType = DeathType.Infection;
                    else if (mBeingSaveState.Condition == Condition.Disease)
                        deathType = DeathType.Disease;
                    else if (mTemperature != null && mTemperature.isMin())
                        deathType = DeathType.Hypothermia;
                    else if (mNutrition != null && mNutrition.isMin())
                        deathType = DeathType.Starvation;
                    else if (mHydration != null && mHydration.isMin())
                        deathType = DeathType.Dehydration;

                    if (deathType != DeathType.Generic) // Otherwise we assume there is no reason to die
                        triggerDeath(deathType);
                }
            }
        }

        /// <summary>
        /// Hook for subclasses. Returning false stops food and water decay and also prevents death
        /// from minimum health in updateStats.
        /// </summary>
        protected virtual bool canDecayStats()
        {
            return true;
        }

        /// <summary>
        /// An attacker is dropped when it is null, dead, destroyed, or farther away than the
        /// disengage distance. The loop stops after the first removal, so at most one attacker
        /// leaves the list per tick.
        /// </summary>
        private void updateAttackers(float timeStep)
        {
            if (mBeingSaveState.Attackers != null)
            {
                int numAttackers = mBeingSaveState.Attackers.Count;
                for (int i = 0; i < numAttackers; i++)
                {
                    Being attacker = mBeingSaveState.Attackers[i];
                    if (attacker == null || attacker.isDead() || attacker.isDestroyed() ||
                        (attacker.getPosition() - getPosition()).magnitude > getDisengageDistance())
                    {
                        mBeingSaveState.Attackers.removeAt(i);
                        --numAttackers;
                        --i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the behaviour state after the base teardown and clears it. Code that reads the
        /// state must not run after this.
        /// </summary>
        public override void destroy()
        {
            base.destroy();
            mBeingSaveState.BeingState.destroy();
            mBeingSaveState.BeingState = null;
        }

        /// <summary>
        /// detachAll runs before the already-dead check, and killing a dead being throws.
        /// Byproducts are captured at the moment of death, so the carcass yield reflects the age
        /// and gender the being had then. An active being plays its longest dying animation and
        /// then enters the dead state. An inactive one runs onDeath immediately and is destroyed
        /// straight away.
        /// </summary>
        public void triggerDeath(DeathType deathType, Being attacker = null)
        {
            detachAll();

            if (isDead())
                throw new GameException("Trying to kill already dead being: " + getName());

            mBeingSaveState.Alive = false;
            mBeingSaveState.ExtractableResources = getByproducts();

            Singleton<SfxPlayer>.Instance.play3D(getDeathSound(), getPosition(), AudioFlags.None);

            if (isActive())
                setState(BeingStateTransition.create(AnimationType.Dying, getLongestVariant(AnimationType.Dying), BeingStateDead.create(deathType, attacker)));
            else
            {
                onDeath(deathType, attacker); // This is because onDeath will attempt to set an active prop, and this could never attach to inactive entities
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
            }

            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
        }

        protected virtual SfxDefinition getDeathSound()
        {
            return null;
        }

        public virtual SfxDefinition getIdleSound(out float chance)
        {
            chance = 0f;
            return null;
        }

        /// <summary>
        /// Only living beings that are present in the world can be chosen as targets.
        /// </summary>
        public override bool isValidAttackTarget()
        {
            return isAlive() && isActive();
        }

        public bool isAlive()
        {
            return mBeingSaveState.Alive;
        }

        public bool isDead()
        {
            return !mBeingSaveState.Alive;
        }

        public bool isDecaying()
        {
            return mBeingSaveState.BeingState is BeingStateDecaying;
        }

        public bool isTransitioning()
        {
            return mBeingSaveState.BeingState is BeingStateTransition;
        }

        public bool areTasksAllowed()
        {
            return mBeingSaveState.BeingState.areTasksAllowed();
        }

        /// <summary>
        /// Dead beings lie aligned to the ground even when their type normally stays upright.
        /// </summary>
        public override bool isAlignedToFloor()
        {
            return getEntityType().isAlignedToFloor() || isDead();
        }

        /// <summary>
        /// Clears attachments, status flags, carried items and the hand prop (the prop only when
        /// active). It then sets every stat to zero and removes any illness.
        /// </summary>
        public virtual void onDeath(DeathType deathType, Being attacker)
        {
            detachAll();

            mPhysicalEntitySaveState.StatusFlags = StatusFlags.None;

            dropAllItems(null);

            if (isActive())
            {
                setActiveProp(null);
            }

            List<Stat> stats = getStats();
            for (int i = 0; i < stats.Count; i++)
                stats[i].setValue(0f);

            mBeingSaveState.Condition = Condition.None;
        }

        public override EntityAmounts getExtractableResources()
        {
            return mBeingSaveState.ExtractableResources;
        }

        public override ResourceAttribute getExtractionTool()
        {
            return ResourceAttribute.Butchering;
        }

        /// <summary>
        /// False both when resources were never set (still alive) and when extraction has used them
        /// up.
        /// </summary>
        public bool hasExtractableResources()
        {
            return mBeingSaveState.ExtractableResources != null && mBeingSaveState.ExtractableResources.getEntryCount() > 0;
        }

        /// <summary>
        /// Takes one unit from a randomly chosen resource entry and returns its type. An emptied
        /// entry is removed, and once the last entry is gone the list becomes null and the GUI is
        /// asked to refresh. Returns null when there is nothing left.
        /// </summary>
        public ResourceType extractResource()
        {
            if (mBeingSaveState.ExtractableResources != null && mBeingSaveState.ExtractableResources.getEntryCount() > 0)
            {
                int index = Singleton<RandomGenerator>.Instance.range(0, mBeingSaveState.ExtractableResources.getEntryCount());
                EntityAmount entry = mBeingSaveState.ExtractableResources.getEntry(index);
                if (entry.getAmount() > 0)
                {
                    entry.remove(1);
                    if (entry.getAmount() == 0)
                    {
                        mBeingSaveState.ExtractableResources.remove(index);
                        if (mBeingSaveState.ExtractableResources.getEntryCount() == 0)
                        {
                            mBeingSaveState.ExtractableResources = null;
                            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
                        }
                    }

                    return entry.getResourceType();
                }
            }

            return null;
        }

        /// <summary>
        /// Casts a ray down the terrain layer, starting 200 above the target and reaching 400, and
        /// places the flight goal 25 above the ground it hits. If the ray misses, the given height
        /// is kept.
        /// </summary>
        public void flyTo(Vector3 position, float radius = 0.1f, AiRule aiRule = null, PhysicalEntity parameter = null)
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(position + Constants.Vector3Up * 200f, Constants.Vector3Down),
                out hitInfo, 400f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y + 25f;
            }

            setState(BeingStateFlying.create(position, radius, aiRule, parameter));
        }

        /// <summary>
        /// Snaps the destination to the ground by casting down the terrain layer, starting 50 above
        /// and reaching 100. On a miss, the given height is kept.
        /// </summary>
        public void goTo(Vector3 position, float radius, AiRule aiRule, Task taskParameter = null)
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(position + Constants.Vector3Up * 50f, Constants.Vector3Down), out hitInfo,
                100f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y;
            }

            setState(BeingStateMoving.create(position, radius, 0f, aiRule, MoveFlags.None, taskParameter));
        }

        public void goTo(TerrainRef terrainRef, float radius, AiRule aiRule, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(terrainRef, radius, 0f, aiRule, MoveFlags.None, taskParameter));
        }

        public void goTo(PhysicalEntity entity, float radius, AiRule aiRule, MoveFlags moveFlags = MoveFlags.None, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, null, radius, 0f, aiRule, moveFlags, taskParameter));
        }

        /// <summary>
        /// Uses the target's own preferred approach distance as the arrival radius.
        /// </summary>
        public void goTo(PhysicalEntity entity, AiRule aiRule, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, null, entity.getTargetDistance(), 0f, aiRule, MoveFlags.None, taskParameter));
        }

        /// <summary>
        /// Same ground snap as goTo, but with an action distance and move flags for orders that end
        /// in an interaction.
        /// </summary>
        public void actionTo(Vector3 position, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(position + Constants.Vector3Up * 50f, Constants.Vector3Down), out hitInfo,
                100f, TerrainConstants.TerrainLayerMask))
            {
                position.y = hitInfo.point.y;
            }

            setState(BeingStateMoving.create(position, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        public void actionTo(PhysicalEntity entity, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, null, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        public void actionTo(PhysicalEntity entity, Being leader, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, leader, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        public void actionTo(PhysicalEntity entity, Vector3 position, float radius, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
        {
            setState(BeingStateMoving.create(entity, position, radius, actionDistance, aiRule, moveFlags, taskParameter));
        }

        /// <summary>
        /// Every goAttack overload sprints and forbids swimming on top of any extra flags. This one
        /// stops at the armed attack distance for the weapon and uses AlertTime as the action
        /// distance.
        /// </summary>
        public void goAttack(PhysicalEntity entity, ResourceType weapon, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            setState(BeingStateMoving.create(entity, null, getArmedAttackDistance(entity, weapon), AlertTime, aiRule,
                MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        /// <summary>
        /// Arrival radius is the unarmed attack distance; the caller chooses the action distance.
        /// </summary>
        public void goAttack(PhysicalEntity entity, float actionDistance, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            setState(BeingStateMoving.create(entity, null, getUnarmedAttackDistance(entity), actionDistance, aiRule,
                MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        public void goAttack(PhysicalEntity entity, float radius, float actionDistance, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            setState(BeingStateMoving.create(entity, null, radius, actionDistance, aiRule,
                MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        /// <summary>
        /// Chases toward a fixed position with a 0.5 arrival radius, tracking the entity as target.
        /// </summary>
        public void goAttack(PhysicalEntity entity, Vector3 position, AiRule aiRule, MoveFlags extraFlags = MoveFlags.None)
        {
            setState(BeingStateMoving.create(entity, position, 0.5f, AlertTime, aiRule, MoveFlags.Sprint | MoveFlags.NoSwimming | extraFlags));
        }

        /// <summary>
        /// AnimationType.Count means plain idle. Otherwise the being plays the animation for the
        /// given time, or for the animation's own length when the time is 0, and then goes idle.
        /// </summary>
        public void setIdle(AnimationType animationType = AnimationType.Count, float time = 0f)
        {
            if (animationType == AnimationType.Count)
                setState(BeingStateIdle.create());
            else
            {
                if (time == 0f)
                    time = getAnimationTime(animationType);

                setState(BeingStateTransition.create(animationType, time, BeingStateIdle.create()));
            }
        }

        public bool wasBlockedRecently()
        {
            return mBeingSaveState.TimeSinceBlock >= 0f && mBeingSaveState.TimeSinceBlock < 4f;
        }

        /// <summary>
        /// Starts the four-second window that wasBlockedRecently reports.
        /// </summary>
        public void setBlocked()
        {
            mBeingSaveState.TimeSinceBlock = 0f;
            setState(BeingStateBlocked.create());
        }

        /// <summary>
        /// Throws for destroyed beings. The new state is validated, and for a transition so is the
        /// state it leads to, before the old state is ended and destroyed. The new state is then
        /// bound with init and told it is starting through onFirstInit, in that order.
        /// </summary>
        public void setState(BeingState state)
        {
            if (isDestroyed())
                throw new System.Exception("Trying to set state of destroyed entity: " + getName());

            checkState(state);

            BeingStateTransition transitionState = state as BeingStateTransition;
            if (transitionState != null)
                checkState(transitionState.getTransitionState());

            if (mBeingSaveState.BeingState != null)
            {
                mBeingSaveState.BeingState.end();
                mBeingSaveState.BeingState.destroy();
            }

            mBeingSaveState.BeingState = state;
            mBeingSaveState.BeingState.init(this);
            mBeingSaveState.BeingState.onFirstInit();
        }

        /// <summary>
        /// Rejects states that target the being itself, states that need a living being when it is
        /// dead, and states that need an active being when it is inactive.
        /// </summary>
        private void checkState(BeingState state)
        {
            if (state.getTargetEntity() == this)
                throw new System.Exception("Entity '" + getName() + "' trying to perform state " + state.GetType().Name +
                    " on itself");

            if (state.requiresAlive() && !isAlive())
                throw new System.Exception("Entity '" + getName() + "' state transition not allowed while dead: " +
                    mBeingSaveState.BeingState.GetType().Name + " -> " + state.GetType().Name);

            if (state.requiresActive() && !isActive())
                throw new System.Exception("Entity '" + getName() + "' state transition not allowed while inactive: " +
                    mBeingSaveState.BeingState.GetType().Name + " -> " + state.GetType().Name);
        }

        /// <summary>
        /// AI rules may only run on living, active beings; any other call throws.
        /// </summary>
        public void runAi()
        {
            if (!isAlive())
                throw new GameException("Trying to run AI rules on dead being: " + getName());

            if (!isActive())
                throw new GameException("Trying to run AI rules on inactive being: " + getName());

            mAiRules.run(this);
        }

        /// <summary>
        /// A null id returns null without consulting the rule list.
        /// </summary>
        public AiRule getAiRule(string id)
        {
            if (id != null)
                return mAiRules.getRule(id);
            else
                return null;
        }

        /// <summary>
        /// Appends the behaviour state's text to the base description.
        /// </summary>
        public override string getDescription()
        {
            string description = base.getDescription();

            if (mBeingSaveState.BeingState != null)
                description += mBeingSaveState.BeingState.getDescription();

            return description;
        }

        public NavigationPath getNavigationPath()
        {
            return mBeingSaveState.BeingState.getNavigationPath();
        }

        public HermiteSpline getSpline()
        {
            return mBeingSaveState.BeingState.getSpline();
        }

        public override string getSubtitle()
        {
            return mSubtitle;
        }

        public Age getAge()
        {
            return mBeingSaveState.Age;
        }

        public Gender getGender()
        {
            return mBeingSaveState.Gender;
        }

        /// <summary>
        /// Casts the saved entity type, so it assumes that type is a BeingType.
        /// </summary>
        public BeingType getBeingType()
        {
            return (BeingType) mSaveState.EntityType.Value;
        }

        public Vector3 getTargetPosition()
        {
            return mBeingSaveState.BeingState.getTargetPosition();
        }

        public PhysicalEntity getTargetEntity()
        {
            return mBeingSaveState.BeingState.getTargetEntity();
        }

        public TerrainRef getTargetTerrainRef()
        {
            return mBeingSaveState.BeingState.getTargetTerrainRef();
        }

        public Task getTaskParameter()
        {
            return mBeingSaveState.BeingState.getTaskParameter();
        }

        public virtual void createAiRules(AiRuleList ruleList)
        {
            // To be implemented in child classes
        }

        public virtual string getAiRuleId()
        {
            // To be implemented in child classes
            return null;
        }

        public Stat getHealth()
        {
            return mHealth;
        }

        public Stat getNutrition()
        {
            return mNutrition;
        }

        public Stat getHydration()
        {
            return mHydration;
        }

        public Stat getStamina()
        {
            return mStamina;
        }

        public Stat getTemperature()
        {
            return mTemperature;
        }

        /// <summary>
        /// These accessors read and write the countdown that tick lowers while idle.
        /// </summary>
        public float getWanderTime()
        {
            return mBeingSaveState.WanderTime;
        }

        public void setWanderTime(float wanderTime)
        {
            mBeingSaveState.WanderTime = wanderTime;
        }

        /// <summary>
        /// Sets the next wander delay to the subclass period ±10. With the default period of 0, it
        /// can come out negative.
        /// </summary>
        public void resetWanderTime()
        {
            mBeingSaveState.WanderTime = getWanderPeriod() + Singleton<RandomGenerator>.Instance.range(-10f, 10f);
        }

        public virtual float getWanderPeriod()
        {
            // To be implemented in derived classes
            return 0f;
        }

        /// <summary>
        /// Drains health by 1 before killing, so the being dies with depleted health and a Thunder
        /// cause.
        /// </summary>
        public void thunderKill()
        {
            mHealth.decay(1f);
            triggerDeath(DeathType.Thunder);
        }

        /// <summary>
        /// Clothing cuts damage by 10%. If the health decay returns true, a living, non-swimming
        /// being is killed and the method returns true; that is the only true result. Otherwise the
        /// hit interrupts any movement and the attacker is recorded. A resident whose health drops
        /// from at least 0.75 to below it in this hit rolls for an infection that starts after a
        /// delay.
        /// </summary>
        public override bool attackDamage(float damage, Being attacker)
        {
            bool overHalf = mHealth.getValue() >= 0.75f;

            if (containsAny(EntityFlags.Clothing))
                damage *= 0.9f;

            if (mHealth.decay(damage))
            {
                if (isAlive() && !isSwimming())
                {
                    triggerDeath(DeathType.Killed, attacker);
                    return true;
                }
            }
            else
            {
                BeingStateMoving beingState = mBeingSaveState.BeingState as BeingStateMoving;
                if (beingState != null)
                    beingState.hit();

                addAttacker(attacker);

                if (this is Resident)
                {
                    if (overHalf && mHealth.getValue() < 0.75f)
                    {
                        if (Singleton<RandomGenerator>.Instance.range(0, GameplayConstants.CombatInfectionChance) == 0)
                            setDelayedCondition(Condition.Infection);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Throws on self-attack and on two player beings fighting each other. Only active
        /// attackers are recorded, and each attacker appears at most once in the list.
        /// </summary>
        public void addAttacker(Being attacker)
        {
            if (attacker == this)
                throw new System.Exception("To add self as attacker: " + this);

            if (attacker.getTeam() == Team.Player && getTeam() == Team.Player)
                throw new System.Exception("Trying to get two player entities to attack each other");

            if (attacker.isActive())
            {
                if (mBeingSaveState.Attackers == null)
                    mBeingSaveState.Attackers = new EntityList<Being>();

                if (!mBeingSaveState.Attackers.contains(attacker))
                    mBeingSaveState.Attackers.add(attacker);
            }
        }

        /// <summary>
        /// Ignores null, inactive and dead entries, and picks the nearest by straight-line
        /// distance. Returns null when none qualify.
        /// </summary>
        public Being getClosestAttacker()
        {
            Being closestAttacker = null;

            if (mBeingSaveState.Attackers != null)
            {
                int numAttackers = mBeingSaveState.Attackers.Count;
                float closestDistance = float.MaxValue;
                Vector3 position = getPosition();
                for (int i = 0; i < numAttackers; i++)
                {
                    Being attacker = mBeingSaveState.Attackers[i];
                    if (attacker != null && attacker.isActive() && attacker.isAlive())
                    {
                        float distance = (position - attacker.getPosition()).magnitude;
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestAttacker = mBeingSaveState.Attackers[i];
                        }
                    }
                }
            }

            return closestAttacker;
        }

        /// <summary>
        /// Prefers this being's own nearest attacker. Failing that, it scans allies for their
        /// nearest attackers and takes the one closest to this being within the disengage distance,
        /// counting only attackers that the ally can reach. Squared distances avoid square roots: a
        /// disengage distance of 10 compares against 100. Any non-null restrictedEntityType
        /// switches the scan to entities that share this being's own entity type.
        /// </summary>
        public Being findBestAttacker(EntityType restrictedEntityType = null)
        {
            Being dangerousEntity = getClosestAttacker();
            if (dangerousEntity == null)
            {
                float disengageDistance = getDisengageDistance();
                float disengageDistSq = disengageDistance * disengageDistance;
                float closestSqDistance = float.MaxValue;

                List<Entity> teamBeings;
                if (restrictedEntityType != null)
                    teamBeings = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities(getTeam(), getEntityType());
                else
                    teamBeings = getTeamBeings(getTeam());

                int numBeings = teamBeings.Count;

                for (int i = 0; i < numBeings; i++)
                {
                    Being being = teamBeings[i] as Being;
                    if (being != null && being.isAlive())
                    {
                        Being attacker = being.getClosestAttacker();
                        if (attacker != null)
                        {
                            if (being.reachable(attacker))
                            {
                                float candidateSqDistance = (attacker.getPosition() - getPosition()).sqrMagnitude;
                                if (candidateSqDistance < disengageDistSq && candidateSqDistance < closestSqDistance)
                                {
                                    dangerousEntity = attacker;
                                    closestSqDistance = candidateSqDistance;
                                }
                            }
                        }
                    }
                }
            }

            return dangerousEntity;
        }

        /// <summary>
        /// Collects Human and Animal entities of this being's team from the entity manager,
        /// skipping either group when the manager returns null.
        /// </summary>
        private List<Entity> getTeamBeings(Team team)
        {
            List<Entity> teamBeings = new List<Entity>();

            var humanTypeEntities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Human>(getTeam());
            if (humanTypeEntities != null)
                teamBeings.AddRange(humanTypeEntities);

            var animalTypeEntities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Animal>(getTeam());
            if (animalTypeEntities != null)
                teamBeings.AddRange(animalTypeEntities);

            return teamBeings;
        }

        public override bool isOperational()
        {
            return isAlive();
        }

        public float getMoveSpeed()
        {
            return mMoveSpeed;
        }

        public float getSprintSpeed()
        {
            return mSprintSpeed;
        }

        public float getStaminaTime()
        {
            return mStaminaTime;
        }

        public bool isIdle()
        {
            return mBeingSaveState.BeingState is BeingStateIdle;
        }

        public bool isDrinking()
        {
            return mBeingSaveState.BeingState is BeingStateDrinking;
        }

        public bool isSwimming()
        {
            return mBeingSaveState.BeingState.isSwimming();
        }

        public override bool isConcealed()
        {
            return mBeingSaveState.BeingState.isConcealed();
        }

        public bool isRecovering()
        {
            return mBeingSaveState.BeingState.isRecovering();
        }

        public bool isSprinting()
        {
            return mBeingSaveState.BeingState.isSprinting();
        }

        public bool isMoving()
        {
            return mBeingSaveState.BeingState.isMoving();
        }

        public override Vector3 getVelocity()
        {
            return mBeingSaveState.BeingState.getVelocity();
        }

        public float getAttackPeriod()
        {
            return getBeingType().getAttackPeriod();
        }

        public float getAttackHitTime()
        {
            return getBeingType().getAttackHitTime();
        }

        /// <summary>
        /// Only fills in years when none were set. The draw falls within the current age band: 1 up
        /// to the adult threshold for young beings, adult to old for adults, and old up to five
        /// short of the death age for old beings.
        /// </summary>
        public void setRandomYearsOld()
        {
            if (mBeingSaveState.YearsOld == 0)
            {
                int adultYearsOld = getBeingType().getAdultYearsOld();
                int oldYearsOld = getBeingType().getOldYearsOld();
                int deathYearsOld = getBeingType().getDeathYearsOld();
                switch (mBeingSaveState.Age)
                {
                    case Age.Young:
                        mBeingSaveState.YearsOld =
                            Singleton<RandomGenerator>.Instance.range(1, adultYearsOld);
                        break;
                    case Age.Adult:
                        mBeingSaveState.YearsOld =
                            Singleton<RandomGenerator>.Instance.range(adultYearsOld, oldYearsOld);
                        break;
                    case Age.Old:
                        mBeingSaveState.YearsOld =
                            Singleton<RandomGenerator>.Instance.range(oldYearsOld, deathYearsOld - 5);
                        break;
                }
            }
        }

        /// <summary>
        /// Aging, birth and old-age death apply only to the player's team.
        /// </summary>
        public bool doesAge()
        {
            return getTeam() == Team.Player;
        }

        /// <summary>
        /// Converts the being's type byproducts, unscaled by age or gender, into resource entities
        /// one unit at a time. It stores each in the given structure and then removes the being
        /// from the world.
        /// </summary>
        public void slaughter(Structure structure)
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            EntityAmounts byproducts = getBeingType().getByproducts();
            int byproductCount = byproducts.getEntryCount();
            for (int i = 0; i < byproductCount; i++)
            {
                EntityAmount entry = byproducts.getEntry(i);
                int count = entry.getAmount();
                for (int j = 0; j < count; j++)
                {

                    Resource resource = entityManager.createEntityOnFloor<Resource>(entry.getResourceType(),
                        new EntityParameters(getPosition(), default(Quaternion)));

                    structure.storeItem(resource, SlotType.Count);
                }
            }

            entityManager.destroyPhysicalEntity(this);
        }

        public int getYearsOld()
        {
            return mBeingSaveState.YearsOld;
        }

        public void resetDecayTime()
        {
            // Only a being in the dead state has a decay timer to reset; in any other state this
            // call does nothing.
            BeingStateDead deadState = mBeingSaveState.BeingState as BeingStateDead;
            if (deadState != null)
                deadState.resetTime();
        }

        public void addSecondaryTarget(PhysicalEntity physicalEntity)
        {
            mBeingSaveState.BeingState.addSecondaryTarget(physicalEntity);
        }

        /// <summary>
        /// Adds each entity except the excluded one to the current state's secondary targets.
        /// </summary>
        public void addSecondaryTargets<T>(List<T> physicalEntities, T exclude = null) where T : PhysicalEntity
        {
            if (physicalEntities != null)
            {
                for (int i = 0; i < physicalEntities.Count; i++)
                {
                    if (exclude != physicalEntities[i])
                        addSecondaryTarget(physicalEntities[i]);
                }
            }
        }

        public void addSecondaryTargets<T>(EntityList<T> physicalEntities, T exclude = null) where T : PhysicalEntity
        {
            if (physicalEntities != null)
            {
                for (int i = 0; i < physicalEntities.Count; i++)
                {
                    T physicalEntity = physicalEntities[i];
                    // Unlike the List overload, this one skips null entries.
                    if (physicalEntity != null && exclude != physicalEntity)
                        addSecondaryTarget(physicalEntity);
                }
            }
        }

        public EntityList<PhysicalEntity> getSecondaryTargets()
        {
            return mBeingSaveState.BeingState.getSecondaryTargets();
        }

        public int getSecondaryTargetCount()
        {
            EntityList<PhysicalEntity> targets = getSecondaryTargets();
            if (targets != null)
                return targets.Count;
            else
                return 0;
        }

        public void setYearsOld(int yearsOld)
        {
            mBeingSaveState.YearsOld = yearsOld;
        }

        public override bool isMobile()
        {
            return isActive() && isAlive();
        }

        /// <summary>
        /// A transport the being is attached to decides the animation. Otherwise efficiency below
        /// 0.75 gives the wounded walk.
        /// </summary>
        public virtual AnimationType getMovingAnimation()
        {
            Transport attached = getAttached<Transport>();
            if (attached != null)
                return attached.getTransportType().getAnimation();
            else if (getEfficiencyRatio() < 0.75f)
                return AnimationType.MovingWounded;

            return AnimationType.Moving;
        }

        public virtual GameObject setActiveProp(PhysicalEntityType rightHandProp = null, PhysicalEntityType leftHandProp = null, PhysicalEntityType backProp = null)
        {
            // To be implemented in derived classes
            return null;
        }

        public virtual PhysicalEntityType getActiveProp()
        {
            return null;
        }

        /// <summary>
        /// Returns the first attached entity of the requested type, or null.
        /// </summary>
        public T getAttached<T>() where T: PhysicalEntity
        {
            if (mPhysicalEntitySaveState.AttachedEntities != null)
            {
                for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
                {
                    T attachedEntity = mPhysicalEntitySaveState.AttachedEntities[i] as T;
                    if (attachedEntity != null)
                        return attachedEntity;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for a transport attached directly, then for one attached to an animal the being is
        /// attached to.
        /// </summary>
        public Transport getCurrentTransport()
        {
            Transport transport = getAttached<Transport>();
            if (transport != null)
                return transport;
            else
            {
                Animal standingAnimal = getAttached<Animal>();
                if (standingAnimal != null)
                    return standingAnimal.getAttached<Transport>();
            }

            return null;
        }

        /// <summary>
        /// These helpers treat a missing stat as not low, not critical and not at minimum.
        /// </summary>
        protected bool isStatOptimal(Stat stat)
        {
            return stat != null && !stat.isLow();
        }

        protected bool isStatCritical(Stat stat)
        {
            return stat != null && stat.isCritical();
        }

        protected bool isStatMin(Stat stat)
        {
            return stat != null && stat.isMin();
        }

        protected bool isStatLow(Stat stat)
        {
            return stat != null && stat.isLow();
        }

        /// <summary>
        /// Animations are chosen per age and gender, so a change of age band needs them reselected.
        /// </summary>
        protected override void addAnimations(AnimationVariants variants, Animation component)
        {
            variants.addToComponent(component, mBeingSaveState.Age, mBeingSaveState.Gender);
        }

        public override AnimationClip[] getAnimations(AnimationType animation)
        {
            return getPhysicalEntityType().getAnimations(animation, mBeingSaveState.Age, mBeingSaveState.Gender);
        }

        public virtual bool hasToShelter()
        {
            return false;
        }

        public virtual bool hasToExitShelter()
        {
            return false;
        }

        public override bool isSelectable()
        {
            if (isDestroyed())
                return false;

            return isActive();
        }

        public bool isFinalizingTask()
        {
            return mBeingSaveState.BeingState.isFinalizingTask();
        }

        public override void onSpawn()
        {
            setRandomYearsOld();
        }

        /// <summary>
        /// Among enabled stats that have a warning sign, the one with the lowest value below 0.3
        /// wins, and its colour is used. Disease or infection overrides any stat warning with a red
        /// bar. Inactive beings show no sign and black.
        /// </summary>
        protected override WarningSign calculateWarningSign(ref Color color)
        {
            int numStats = mPhysicalEntitySaveState.Stats.Count;
            WarningSign warningSign = WarningSign.Count;
            float minValue = 0.3f;
            Color warningColor = Constants.ColorBlack;

            if (isActive())
            {
                if (isOperational())
                {
                    for (int i = 0; i < numStats; i++)
                    {
                        Stat stat = mPhysicalEntitySaveState.Stats[i];
                        if (stat.isEnabled())
                        {
                            WarningSign currentWarningSign = stat.getWarningSign();
                            if (currentWarningSign != WarningSign.Count)
                            {
                                if (stat.getValue() < minValue)
                                {
                                    warningSign = currentWarningSign;
                                    warningColor = stat.getColor();
                                    minValue = stat.getValue();
                                }
                            }
                        }
                    }
                }

                if (mBeingSaveState.Condition == Condition.Disease)
                {
                    warningSign = WarningSign.Disease;
                    warningColor = GuiSettings.Instance.BarRed;
                }
                else if (mBeingSaveState.Condition == Condition.Infection)
                {
                    warningSign = WarningSign.Infection;
                    warningColor = GuiSettings.Instance.BarRed;
                }
            }

            color = warningColor;

            return warningSign;
        }

        /// <summary>
        /// Scales the type's byproducts by the health multiplier, rounding each amount and keeping
        /// at least 1. For example, 5 units for an adult female (0.9) gives 4.5, which RoundToInt
        /// takes to the even 4. For a young female (0.45), 3 units gives 1.35, which rounds to 1.
        /// The type's own list is cloned first, so it is left unchanged.
        /// </summary>
        public EntityAmounts getByproducts()
        {
            EntityAmounts byproducts = getBeingType().getByproducts().clone();
            float healthMultiplier = getHealthMultiplier();
            for (int i = 0; i < byproducts.getEntryCount(); i++)
            {
                EntityAmount byproduct = byproducts.getEntry(i);
                byproduct.setAmount(Mathf.Max(Mathf.RoundToInt(byproduct.getAmount() * healthMultiplier), 1));
            }

            return byproducts;
        }

        /// <summary>
        /// Young beings count 0.5, old beings 0.75, and females a further 0.9, so an old female
        /// gets 0.675. The same factor scales maximum health and carcass yield.
        /// </summary>
        public float getHealthMultiplier()
        {
            float healthMultiplier = 1f;
            if (mBeingSaveState.Age == Age.Young)
                healthMultiplier *= 0.5f;
            if (mBeingSaveState.Age == Age.Old)
                healthMultiplier *= 0.75f;
            if (mBeingSaveState.Gender == Gender.Female)
                healthMultiplier *= 0.9f;

            return healthMultiplier;
        }

        public bool isPregnant()
        {
            return mBeingSaveState.TimeToBirth > 0f || mBeingSaveState.BirthPending;
        }

        /// <summary>
        /// With a weapon, reach is the weapon's fighting range plus the target's largest half size,
        /// or its smallest half size for gates. Unarmed, reach is both half sizes plus 0.5.
        /// </summary>
        public float getMeleeAttackRange(PhysicalEntity target, ResourceType weapon = null)
        {
            if (weapon != null)
            {
                float distance = weapon.getRange(ResourceAttribute.Fighting);
                distance += (!target.hasAnyFlag(EntityFlags.Gate)) ? target.getMaxHalfSize() : target.getMinHalfSize();
                return distance;
            }
            else
                return getMaxHalfSize() + target.getMaxHalfSize() + 0.5f;
        }

        /// <summary>
        /// Subtracts 0.5 from melee reach and keeps at least 0.25, so unarmed it equals the sum of
        /// both half sizes. For example, half sizes of 0.4 and 0.6 give 1.0.
        /// </summary>
        public float getUnarmedAttackDistance(PhysicalEntity target)
        {
            return Mathf.Max(getMeleeAttackRange(target) - 0.5f, 0.25f);
        }

        /// <summary>
        /// Takes the longer of the weapon's hunting range and its melee reach, subtracts 0.5, and
        /// keeps at least 0.25.
        /// </summary>
        public float getArmedAttackDistance(PhysicalEntity target, ResourceType weapon)
        {
            return Mathf.Max(Mathf.Max(weapon.getRange(ResourceAttribute.Hunting), getMeleeAttackRange(target, weapon)) - 0.5f, 0.25f);
        }

        public bool isPlanting()
        {    
            return mBeingSaveState.BeingState.isPlanting();
        }

        public bool isHarvesting()
        {
            return mBeingSaveState.BeingState.isHarvesting();
        }

        public Condition getCondition()
        {
            return mBeingSaveState.Condition;
        }

        /// <summary>
        /// With a collider, an anchor is placed under the matching skeleton bone, found by the name
        /// of the collider's parent. The anchor copies the collider's local transform, so the
        /// volume follows the animated bone. Without a collider, a box is built from skinned mesh
        /// bounds, skipping meshes whose name contains "head". The last such mesh found sets the
        /// box, and the method throws if none is found.
        /// </summary>
        public override OrientedVolume calculateBoundingVolume()
        {
            OrientedVolume orientedVolume = null;
            Collider collider = getCollisionModel().GetComponentInChildren<Collider>(true);
            if (collider != null)
            {
                string boneName = collider.gameObject.transform.parent.name;
                GameObject parentBone = getGameObject().GetComponentInChildren<SkinnedMeshRenderer>().findBone(boneName).gameObject;
                Transform anchorTransform = parentBone.transform.Find(BoundingVolumeAnchorName);
                GameObject anchor = anchorTransform != null ? anchorTransform.gameObject : new GameObject();
                anchor.name = BoundingVolumeAnchorName;
                anchor.transform.parent = parentBone.transform;
                anchor.transform.localPosition = collider.gameObject.transform.localPosition;
                anchor.transform.localRotation = collider.gameObject.transform.localRotation;
                anchor.transform.localScale = collider.gameObject.transform.localScale;

                orientedVolume = new OrientedVolume(anchor.transform, colliderToBoundingVolume(collider));
            }
            else
            {
                SkinnedMeshRenderer[] meshes = getModel().GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int i = 0; i < meshes.Length; ++i)
                {
                    if (!meshes[i].name.ToLower().Contains("head"))
                    {
                        Mesh mesh = meshes[i].sharedMesh;
                        orientedVolume = new OrientedVolume(getGameObject().transform, new BoundingBox(mesh.bounds));
                    }
                }
                if (orientedVolume == null)
                    throw new System.Exception("Could not calculate boundign volume for: " + getName());
            }

            return orientedVolume;
        }

        /// <summary>
        /// Sphere, capsule and box colliders map to matching volumes, the capsule becoming a
        /// hemisphere shape with half its height. Any other collider type throws.
        /// </summary>
        public static BoundingVolume colliderToBoundingVolume(Collider collider)
        {
            SphereCollider sphereCollider = collider as SphereCollider;
            if (sphereCollider != null)
                return new BoundingVolumeSphere(sphereCollider.center, sphereCollider.radius);

            CapsuleCollider capsuleCollider = collider as CapsuleCollider;
            if (capsuleCollider != null)
                return new BoundingHemiSphere(capsuleCollider.center, capsuleCollider.radius, capsuleCollider.height * 0.5f);

            BoxCollider boxCollider = collider as BoxCollider;
            if (boxCollider != null)
                return new BoundingBox(boxCollider.center, boxCollider.size);

            throw new System.Exception("Could not find equivalent collider for: " + collider.name);
        }

        public virtual bool hasFlatOrientation()
        {
            return false;
        }

        /// <summary>
        /// Attackers farther than this are dropped from the attacker list and ignored by
        /// findBestAttacker.
        /// </summary>
        public float getDisengageDistance()
        {
            return getCombatDistance() + 5f;
        }

        /// <summary>
        /// Reacts to nearby violence only when the victim is of this being's entity type or both
        /// are on the player's team, and only if shouldReactToAttack agrees.
        /// </summary>
        public void onViolenceNear(PhysicalEntity attacker, PhysicalEntity attacked)
        {
            if (attacked.getEntityType() == getEntityType() || ((attacked.getTeam() == Team.Player) && (getTeam() == Team.Player)))
            {
                if (shouldReactToAttack(attacker))
                    runAi();
            }
        }

        /// <summary>
        /// Dead or inactive beings, beings on the attacker's team and neutral beings ignore
        /// attacks. In all other cases the current behaviour state decides.
        /// </summary>
        public bool shouldReactToAttack(PhysicalEntity attacker)
        {
            if (isDead() || !isActive())
                return false;

            if (attacker.getTeam() == getTeam())
                return false;

            if (getTeam() == Team.Neutral)
                return false;

            return mBeingSaveState.BeingState.shouldReactToAttack(attacker);
        }

        public virtual bool canGetPregnant()
        {
            return false;
        }

        public virtual bool canGiveBirth()
        {
            return true;
        }

        /// <summary>
        /// Checks whether the navigation node nearest this being connects to the node nearest the
        /// point.
        /// </summary>
        public bool reachable(Vector3 point)
        {
            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            return NavigationGraph.reachable(mNearestActiveNode, navigationGraph.findNearestActiveNode(point));
        }

        public bool reachable(PhysicalEntity otherEntity)
        {
            if (otherEntity.hasAnyFlag(EntityFlags.Gate))
            {
                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                if (NavigationGraph.reachable(mNearestActiveNode, navigationGraph.findNearestActiveNode(otherEntity.getPosition() + otherEntity.getDirection())))
                    return true;
                else if (NavigationGraph.reachable(mNearestActiveNode, navigationGraph.findNearestActiveNode(otherEntity.getPosition() + otherEntity.getDirection())))
                    return true;
                else
                    return true;
            }
            else
                return NavigationGraph.reachable(mNearestActiveNode, otherEntity.getNearestActiveNode());
        }

        public AiRule findAiRule<T>()
        {
            return mAiRules.findRule<T>();
        }

        /// <summary>
        /// Type maximum scaled by the same age and gender multiplier used for byproducts.
        /// </summary>
        public override float getMaxHealth()
        {
            return getPhysicalEntityType().getMaxHealth() * getHealthMultiplier();
        }
    }
}
