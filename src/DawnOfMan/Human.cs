/*
 * Defines the abstract base for every human in the game, adding to Being the rest and morale
 * stats, a name, at most one assigned task, hand and back props, and per-entity visuals. The
 * constructor chains a HumanSaveState under the Being save state, initState names the human and
 * randomizes its stats, init rebuilds the subtitle and the saved props, and tick advances stats
 * and cooldowns every frame. When the model is created, the head mesh is swapped first and the
 * materials are tinted second, both chosen from the entity id so that a given id always looks the
 * same. Materials cloned for tinting are kept in a list and freed in destroy.
 */
using System.Collections.Generic;

using MeldeMex;
using UnityEngine;



namespace DawnOfMan {
    /// <summary>
    /// Subclasses must supply getOutfitColors, and it must not return null because
    /// assignMaterialColors throws on null.
    /// </summary>
    public abstract class Human : Being {
        /// <summary>
        /// Created by addStat in the constructor and then read by tick, the tooltip, the recovery
        /// checks and the efficiency ratio.
        /// </summary>
        protected Stat mRest;
        protected Stat mMorale;


        /// <summary>
        /// Used by playBattlecrySound, which only plays the cry when the target is farther away
        /// than this.
        /// </summary>
        public const float BattlecryDistance = 15f;
        /// <summary>
        /// Written into DirectTaskCooldown by onDirectCommand, and canBeAssignedTask refuses
        /// automatic tasks until it counts down to zero.
        /// </summary>
        public const float DirectTaskCooldownTime = 10f;


        /// <summary>
        /// The ColorSetups array on the result must have at least one entry, because
        /// assignMaterialColors picks one of its indices.
        /// </summary>
        public abstract OutfitColors getOutfitColors();

        /// <summary>
        /// Holds every per-instance material copy made in assignMaterialColors so that destroy can
        /// free them.
        /// </summary>
        private List<Material> mCreatedMaterials = new List<Material>();
        protected HumanSaveState mHumanSaveState = new HumanSaveState();

        /// <summary>
        /// Per-human data kept with the Being save state through its DerivedState link, so the
        /// name, task, props and cooldowns are restored together with the rest of the entity.
        /// </summary>
        public class HumanSaveState {
            public string Name;
            /// <summary>
            /// Each entry blocks morale recovery at one structure type until tick finds that it has
            /// expired and removes it.
            /// </summary>
            public List<StructureMoraleCooldown> StructureMoraleCooldowns = new List<StructureMoraleCooldown>();
            public TaskRef Task;
            public float IdleTime = 0;
            /// <summary>
            /// The three prop references are written by setActiveProp and read back in init, so the
            /// carried props survive a reload.
            /// </summary>
            public EntityTypeRef<PhysicalEntityType> ActivePropRightHand;
            public EntityTypeRef<PhysicalEntityType> ActivePropLeftHand;
            public EntityTypeRef<PhysicalEntityType> ActivePropBack;
            /// <summary>
            /// Reduced by timeStep in every tick that has no direct task, so it can drop below
            /// zero. Any value above zero means a direct command was recent.
            /// </summary>
            public float DirectTaskCooldown = 0;
            /// <summary>
            /// A bitmask set as a whole by setBehaviourFlags and tested with hasAnyBehaviorFlag.
            /// </summary>
            public BehaviorFlags BehaviorFlags = BehaviorFlags.None;

            /// <summary>
            /// Left open so that a subclass can chain its own save state here, in the same way this
            /// class links itself into the Being save state.
            /// </summary>
            public object DerivedState;
        }

        public Human() {
            // Makes the Being save state carry this object, so the human fields are stored and
            // restored together with the base fields.
            mBeingSaveState.DerivedState = mHumanSaveState;

            mRest = addStat(StatType.Rest, Icon.Rest, WarningSign.Rest);
            mMorale = addStat(StatType.Morale, Icon.Morale, WarningSign.Morale);
        }

        public override void initState(int entityId, EntityType entityType, EntityParameters parameters) {
            base.initState(entityId, entityType, parameters);
            
            // A name passed in the parameters is kept; without one, a name is generated for this
            // human's gender.
            string name = parameters.getName();
            if( name == null) {
                name = NameGenerator.Instance.generate(getGender());
            }


            mHumanSaveState.Name = name;

            // Every stat except Health gets a random start between 0.8 and 1.0, for example 0.83
            // for one human and 0.97 for another, so that a group does not run low on the same
            // tick. Health keeps whatever the base initState gave it.
            for (int i = 0; i < mPhysicalEntitySaveState.Stats.Count; i++) {
                if (mPhysicalEntitySaveState.Stats[i].getStatType() != StatType.Health) {
                    mPhysicalEntitySaveState.Stats[i].setValue(RandomGenerator.Instance.range(0.8f, 1.0f));
                }
            }
        }

        public override void destroy() {
            base.destroy();


            // Materials made with Instantiate are not released together with the GameObject, so
            // each copy recorded in assignMaterialColors is destroyed here.
            for (int i = 0; i < mCreatedMaterials.Count; ++i) {
                UnityEngine.Object.Destroy(mCreatedMaterials[i]);
            }


        }

        public override void onModelCreated(GameObject model) {
            // The head has to be swapped before tinting, because assignHead puts the head's
            // material on the head renderer, and assignMaterialColors then clones and tints that
            // new material.
            assignHead(model);
            assignMaterialColors(model);
        }

        private void assignMaterialColors(GameObject model) {
            // This lookup also returns the head renderer whose mesh and material assignHead has
            // just replaced.
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
            int rendererCount = renderers.Length;

            HumanType humanType = getHumanType();
            Color32[] skinColors = humanType.getSkinColors();
            // Old humans take their hair color from a separate palette, while young and adult
            // humans share the normal one.
            Color32[] hairColors = (mBeingSaveState.Age != Age.Old) ? humanType.getHairColors() : humanType.getHairOldColors();
            

            // Taking the id modulo the palette length makes the choice repeatable: with id 17 and
            // 5 skin colors the index is 17 % 5 = 2 on every load.
            Color skinColor = skinColors[this.getId() % skinColors.Length];
            Color hairColor = hairColors[this.getId() % hairColors.Length];


            OutfitColors outfitColors = getOutfitColors();
            if (outfitColors == null) {
                throw new System.Exception("Could not get outfit colors for: " + GetType().Name);
            }

            // Because the generator is seeded with the entity id, the same human always draws the
            // same outfit color set.
            RandomGenerator randomGenerator = new RandomGenerator(getId());
            int outfitColorSet = randomGenerator.range(0, outfitColors.ColorSetups.Length);
            for (int i = 0; i < rendererCount; i++) {
                var renderer = renderers[i];

                if (renderer.sharedMaterial == null) {
                    throw new System.Exception("Model " + model.name + ", is missing material in renderer");
                }



                Material material = UnityEngine.Object.Instantiate<Material>(renderer.sharedMaterial); //So we don't change the shared material. We have to destroy them when we are destroyed


                // The copy is recorded even when it lacks the Tint property and is not assigned,
                // so destroy still frees it.
                mCreatedMaterials.Add(material);

                // Only tintable materials get the copy assigned. All other renderers keep their
                // shared material untouched.
                if (material.HasProperty(ShaderId.Tint)) {
                    // The four tint channels carry skin, hair, outfit primary and outfit secondary
                    // colors, in that order.
                    material.SetColor(ShaderId.TintColor1, skinColor);
                    material.SetColor(ShaderId.TintColor2, hairColor);
                    material.SetColor(ShaderId.TintColor3, outfitColors.ColorSetups[outfitColorSet].Primary);
                    material.SetColor(ShaderId.TintColor4, outfitColors.ColorSetups[outfitColorSet].Secondary);

                    renderer.material = material;
                }
            }
        }

        private void assignHead(GameObject model) {
            HumanType humanType = getHumanType();
            SuperEra superEra = KnowledgeManager.CurrentInstance.getSuperEra();

            Age age = getAge();
            Gender gender = getGender();

            int headCount = humanType.getHeadCount(superEra, age, gender);
            // The head count must be at least one, because the id modulo a count of zero throws.
            // The id picks the head repeatably, so with id 10 and 3 heads it is always index 1.
            GameObject newHead = humanType.getHead(superEra, age, gender, mSaveState.Id % headCount);

            //Find head sekeleton
            SkinnedMeshRenderer headSkeleton = newHead.GetComponentInChildren<SkinnedMeshRenderer>();
            // This renderer from the chosen head prefab supplies the mesh and material that are
            // copied onto the body's head renderer.
            if (headSkeleton == null) {
                throw new GameException("Could not find head mesh in head model" + newHead.name);
            }

            //We want to replace the head mesh so that we can switch the new head's bone structure over to the human's bone structure to get the correcty positioning for the new head
            SkinnedMeshRenderer[] skinnedMeshRenderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            SkinnedMeshRenderer headMesh = null;

            // The name test is case-insensitive, and if several renderers match, the last one
            // found is used.
            for (int i = 0; i < skinnedMeshRenderers.Length; i++) {
                if (skinnedMeshRenderers[i].gameObject.name.ToLower().Contains("head")) {
                    headMesh = skinnedMeshRenderers[i];
                }
            }

            if (headMesh == null) {
                throw new GameException("Could not find mesh head in model " + model.name);
            }

            // A bone count or root bone mismatch only raises a visual warning; the swap still goes
            // ahead.
            if (headMesh.bones.Length != headSkeleton.bones.Length) {
                ErrorManager.visualWarning("Head: " + headSkeleton.name + ", has " + headSkeleton.bones.Length + ", bones and it should have: " + headMesh.bones.Length);
            }

            if (headMesh.rootBone.name != headSkeleton.rootBone.name) {
                ErrorManager.visualWarning("Head: " + headSkeleton.name + ", has root bone " + headSkeleton.rootBone.name + ", and it should be: " + headMesh.rootBone.name);
            }


            headMesh.gameObject.name = "Replaced Head Mesh: " + headSkeleton.sharedMesh.name;


            // Only the mesh and material are replaced, and the body renderer keeps its own bones
            // array and root bone. The new mesh's bone layout therefore has to match the body's,
            // which is what the two warnings above check.
            headMesh.sharedMesh = headSkeleton.sharedMesh;
            headMesh.sharedMaterial = headSkeleton.sharedMaterial;

        }

        public override void init() {
            base.init();


            // The subtitle is rebuilt from the saved age and gender, so it is correct after a
            // load.
            updateSubtitle();

            if (isActive()) {
                // Props are restored from the save state only while the entity is active, because
                // setActiveProp throws for an inactive one.
                setActiveProp(mHumanSaveState.ActivePropRightHand.Value, mHumanSaveState.ActivePropLeftHand.Value, mHumanSaveState.ActivePropBack.Value);
            }
        }

        public override void tick(float timeStep) {
            base.tick(timeStep);

            // Rest decays whenever the human is not recovering. For a player-team human during an
            // alert it decays at half speed: with timeStep 1, it loses 0.5 / RestDecayTime instead
            // of 1 / RestDecayTime.
            if (mRest != null && mRest.isEnabled()) {
                if (!isRecovering()) {
                    float restFactor = 1.0f;

                    if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert && this.getTeam() == Team.Player) { //Most settlements won't be in Alert Level, so it's better to do the double check
                        restFactor = 0.5f;
                    }

                    mRest.decay(restFactor * timeStep / GameplayConstants.RestDecayTime);
                }
            }



            // This check runs again on every tick, so a dead human moves to the decaying state on
            // the first tick after nothing is left to extract from it.
            if (mBeingSaveState.ExtractableResources == null) { //Resource is empty
                if (mBeingSaveState.BeingState is BeingStateDead) {
                    setState(BeingStateDecaying.create());
                }
            }

            // When nutrition, hydration or temperature is at its minimum, health and morale drain;
            // otherwise health can regenerate in the else branch.
            if (isStatMin(mNutrition) || isStatMin(mHydration) || isStatMin(mTemperature)) {
                if (canDecayStats()) {
                    // The two multipliers combine. A recovering young or old human gets 0.25 ×
                    // 1.25 = 0.3125, and an adult who is not recovering gets 1 × 0.75 = 0.75.
                    float factor = (isRecovering()) ? 0.25f : 1.0f;
                    factor *= (getAge() != Age.Adult) ? 1.25f : 0.75f;



                    // Health is sampled before and after the decay so that the disease roll
                    // happens only on the tick it falls through 0.75, for example from 0.76 to
                    // 0.74, and not on every tick spent below 0.75.
                    bool wasHealthy = (mHealth.getValue() >= 0.75f);
                    
                    mHealth.decay(factor * timeStep / GameplayConstants.HealthDecayTime);
                    mMorale.decay(factor * timeStep / GameplayConstants.MoraleLowStatsDecayTime);

                    bool becameUnhealthy = (wasHealthy && mHealth.getValue() < 0.75f);


                    if (becameUnhealthy) {
                        // Disease is scheduled only when the random draw from range(0,
                        // LowStatsDiseaseChance) comes out as zero.
                        if (RandomGenerator.Instance.range(0, GameplayConstants.LowStatsDiseaseChance) == 0) {
                            this.setDelayedCondition(Condition.Disease);
                        }
                    }
                }
            } else {
                // Health regenerates only when the human has no condition and nutrition, hydration
                // and temperature are all optimal.
                bool noCondition = !hasCondition();
                bool optimalStats = isStatOptimal(mNutrition) && isStatOptimal(mHydration) && isStatOptimal(mTemperature);

                if (noCondition && optimalStats) {
                    mHealth.increase(timeStep / GameplayConstants.HealthRecoveryTime);
                }
            }

            if (mMorale != null && mMorale.isEnabled()) {
                // An active disaster drains morale at its own rate per second, whatever the other
                // stats are.
                Disaster disaster = DisasterManager.CurrentInstance.getCurrentDisaster();
                if (disaster != null) {
                    mMorale.decay(disaster.getMoraleDecrease() * timeStep);
                }
            }

            //Update structure morale cooldowns
            var structureMoraleCooldowns = mHumanSaveState.StructureMoraleCooldowns;
            int structureMoraleCooldownCount = structureMoraleCooldowns.Count;
            // Each cooldown's update returns true once it has expired. The break right after
            // RemoveAt keeps the captured count from indexing past the shortened list.
            for (int i = 0; i < structureMoraleCooldownCount; ++i) {
                if (structureMoraleCooldowns[i].update(timeStep)) {
                    structureMoraleCooldowns.RemoveAt(i); //As soon as we remove one cooldown it doesn't make sense to check the other ones, since this is only called once per frame
                    break;
                }
            }




            Task task = getTask();
            // Holding a direct task resets the cooldown to its full value on every tick through
            // onDirectCommand. The countdown only starts once the task is gone or no longer
            // direct, so automatic tasks wait 10 more seconds after that.
            if (task != null && task.isDirect()) {
                onDirectCommand();
            } else {
                mHumanSaveState.DirectTaskCooldown -= timeStep;
            }
        }

        public override void updateSubtitle() {
            // Builds the subtitle from the age string, a space and the gender string.
            mSubtitle = AgeUtil.getHumanAgeString(mBeingSaveState.Age) + " " + GenderUtil.getGenderString(mBeingSaveState.Gender);
        }

        /// <summary>
        /// The human must have no task when this is called, otherwise it throws, so callers use
        /// clearTask first. The human is added to the task's performers before the reference is
        /// stored.
        /// </summary>
        public void setTask(Task task) {

            if (mHumanSaveState.Task.Value != null) {
                throw new System.Exception("Human already has task assigned to them");
            }

            task.addPerformer(this);
            mHumanSaveState.Task.Value = task;
        }

        public Task getTask() {
            return mHumanSaveState.Task.Value;
        }

        //langdoc: Clears the assigned task, if not empty
        public void clearTask() {
            // The human is removed from the task's performer list only if the task still exists,
            // but the reference is cleared in every case.
            Task task = mHumanSaveState.Task.Value;

            if (task != null && !task.isDestroyed()) {
                task.removePerformer(this);
            }

            mHumanSaveState.Task.Value = null;
        }

        public override string getName() {
            return mHumanSaveState.Name;
        }

        public HumanType getHumanType() {
            // The entity type must be a HumanType; any other type makes this cast throw.
            return (HumanType) mSaveState.EntityType.Value;
        }

        public override Texture2D getIcon() {
            return getHumanType().getIcon(mBeingSaveState.Gender, mBeingSaveState.Age);
        }

        public Stat getRest() {
            return mRest;
        }
        public Stat getMorale() {
            return mMorale;
        }

        public override GuiLayout getTooltipLayout() {
            var tooltip = new GuiGridLayout(1, GuiFlags.None);
            tooltip.setOuterMargin(GuiConstants.getMargin());

            var titleLabel = new GuiLabel(getIcon(), getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
            titleLabel.setTextColor(GuiSettings.Instance.TextColor);
            tooltip.add(titleLabel);


            var descriptionLabel = new GuiLabel(getDescription(), GuiElementSize.Small, GuiFlags.AutoSize);
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            tooltip.add(descriptionLabel);


            addTooltipBar(tooltip, mHealth);
            addTooltipBar(tooltip, mRest);
            addTooltipBar(tooltip, mNutrition);
            addTooltipBar(tooltip, mHydration);
            addTooltipBar(tooltip, mTemperature);

            return tooltip;
        }

        private void addTooltipBar(GuiGridLayout gridLayout, Stat stat) {
            GuiGridLayout rowGrid = new GuiGridLayout(2, GuiFlags.None);
            rowGrid.setMargin(0);


            rowGrid.add(new GuiImage(GlobalResources.getIcon(stat.getIcon()), GuiElementSize.VerySmall));
            // The bar is given the stat's getValue and getColor methods rather than their current
            // results, so it can read live values every time it refreshes.
            rowGrid.add(new GuiBar(stat.getName(), stat.getValue, stat.getColor, GuiElementSize.Small, GuiFlags.Smooth));

            gridLayout.add(rowGrid);
        }

        public override SlotDefinition[] getSlotDefinitions() {
            // Young and old humans get their own slot layouts, and every other age uses the
            // default layout. The result is null when slots are not allowed.
            if (canHaveSlots()) {
                HumanType humanType = getHumanType();
                if (mBeingSaveState.Age == Age.Young) {
                    return humanType.getChildSlots();
                } else if (mBeingSaveState.Age == Age.Old) {
                    return humanType.getOldSlots();
                }
                return humanType.getSlots();
            }
            return null;
        }


        public bool hasToEat() {
            return hasToRecoverStat(mNutrition);
        }
        public bool hasToDrink() {
            return hasToRecoverStat(mHydration);
        }
        public bool hasToRest() {
            return hasToRecoverStat(mRest);
        }
        /// <summary>
        /// Shelter is sought for temperature only while food and water are not critical, because
        /// those needs have to be met outside.
        /// </summary>
        public override bool hasToShelter() {
            return hasToRecoverStat(mTemperature) && !mNutrition.isCritical() && !mHydration.isCritical();
        }
        public override bool hasToExitShelter() {
            // Leaving is forced by critical food or water, or once temperature has fully
            // recovered.
            return (mNutrition.isCritical() || mHydration.isCritical()) || mTemperature.isMax();
        }
        /// <summary>
        /// Critical food or water always means leaving. In an operational watchtower a human with a
        /// hunting tool stays. In any other operational structure a human without a hunting tool,
        /// or with critical health, stays. Everyone else leaves, including humans with no structure
        /// or a non-operational one.
        /// </summary>
        public bool shouldExitShelterOnAlert(Structure structure) {
            if (getNutrition().isCritical() || getHydration().isCritical()) {
                return true;
            }

            if (structure != null) {
                if (structure.isOperational()) {
                    if (structure.hasAnyFlag(EntityFlags.Watchtower)) {
                        if (hasTool(ResourceAttribute.Hunting, false)) {
                            return false;
                        }
                    } else {
                        if (!hasTool(ResourceAttribute.Hunting, false) || getHealth().isCritical()) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        public bool hasToRecoverMorale() {
            return hasToRecoverStat(mMorale);
        }

        /// <summary>
        /// A critical stat always needs recovery. A merely low stat counts only when there is no
        /// alert, no task, nothing attached and no heavy item carried, so busy humans put it off
        /// until it becomes critical.
        /// </summary>
        public bool hasToRecoverStat(Stat stat) {
            if (stat.isCritical()) {
                return true;
            } else if ((SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert) &&
                stat.isLow() && mHumanSaveState.Task.Value == null && this.getAttachedEntity() == null && !containsAny(EntityFlags.Heavy)) {
                return true;
            }

            return false;
        }

        public override GameObject getModel() {
            // When an outfit is worn, its type id is converted to camel case and "Outfit" is
            // removed to get the model variant name. Without an outfit, the Metal Age uses
            // "DefaultMetalAge" and every other era uses "Default".
            Resource outfit = getOutfit();
            HumanType humanType = getHumanType();

            if (outfit != null) {
               return humanType.getModel(mBeingSaveState.Age, mBeingSaveState.Gender, Util.lowerCaseToCamelCase(outfit.getEntityType().getId()).Replace("Outfit", ""));
            }

            SuperEra superEra = KnowledgeManager.CurrentInstance.getSuperEra();

            if (superEra == SuperEra.MetalAge) {
                return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "DefaultMetalAge");
            }

            return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "Default");

        }

        public override int getColdProtection() {
            // Returns the highest Warmth value found in any tool or clothing slot.
            return getToolsAttribute(ResourceAttribute.Warmth); 
        }

        //Can be used to change only the prop to be shown in the right hand
        public GameObject setToolProp(ResourceType weapon) {
            // Weapons that fire arrows are shown in the left hand and all others in the right.
            // Because setActiveProp replaces all three props, the other hand and the back are
            // cleared.
            if (weapon != null && weapon.getProjectileType() == ProjectileType.Arrow) {
                return setActiveProp(null, weapon);
            }

            return setActiveProp(weapon, null);
        }

        /// <summary>
        /// The save state is written before the GameObjects are rebuilt, so init can restore the
        /// same props after a load. The left-hand object is returned if there is one, otherwise the
        /// right-hand one; the back prop is never returned.
        /// </summary>
        public override GameObject setActiveProp(PhysicalEntityType rightHandProp = null, PhysicalEntityType leftHandProp = null, PhysicalEntityType backProp = null) {
            if (!isActive()) {
                throw new GameException("Can not set prop for inactive object: " + getName());
            }

            mHumanSaveState.ActivePropRightHand.Value = rightHandProp;
            mHumanSaveState.ActivePropLeftHand.Value = leftHandProp;
            mHumanSaveState.ActivePropBack.Value = backProp;


            // Old props are removed before new ones are added. The same tag strings are appended
            // to the new prop names in addProp.
            destroyProp("(HandPropRight)");
            destroyProp("(HandPropLeft)");
            destroyProp("(PropBack)");

            var propRightHand = addProp(rightHandProp, "HandAnchorRight", "(HandPropRight)");
            var propLeftHand = addProp(leftHandProp, "HandAnchorLeft", "(HandPropLeft)");

            addProp(backProp, "BackAnchor", "(PropBack)");

            if (propLeftHand != null) {
                return propLeftHand;
            }

            return propRightHand;
        }

        public override PhysicalEntityType getActiveProp() {
            // Only the right-hand prop is reported here.
            return mHumanSaveState.ActivePropRightHand.Value;
        }

        /// <summary>
        /// A tool in either hand counts, but the back prop is ignored.
        /// </summary>
        public bool anyToolProps() {

            PhysicalEntityType propRight = mHumanSaveState.ActivePropRightHand.Value;
            if (propRight != null && propRight.hasAnyFlag(EntityFlags.Tool)) {
                return true;
            }

            PhysicalEntityType propLeft = mHumanSaveState.ActivePropLeftHand.Value;
            if (propLeft != null && propLeft.hasAnyFlag(EntityFlags.Tool)) {
                return true;
            }

            return false;
        }

        private void destroyProp(string propName) {
            var props = mObject.getObjectsWithTextTag(propName);
            if (props != null) {
                int propCount = props.Length;
                for (int i = 0; i < propCount; i++) {
                    UnityEngine.Object.Destroy(props[i]);
                }
            }
        }

        /// <summary>
        /// Returns null when the prop is null or the anchor cannot be found. Passing false to
        /// SetParent makes the model's local transform relative to the anchor, so it sits at the
        /// anchor's position in the hand or on the back.
        /// </summary>
        private GameObject addProp(PhysicalEntityType prop, string anchorTag, string propTag) {
            if (prop != null) {
                var handAnchor = mObject.getObjectWithTextTag(anchorTag);
                if (handAnchor != null) {
                    GameObject propObject = UnityEngine.Object.Instantiate<GameObject>(prop.getModel(0));
                    propObject.name = prop.getName() + propTag;
                    propObject.transform.SetParent(handAnchor.transform, false);

                    return propObject;
                }
            }

            return null;
        }




        public override AnimationType getMovingAnimation() {
            // An attached transport decides the animation first. After that the right-hand prop is
            // used, or the left-hand prop if the right hand is empty.
            Transport transport = getAttached<Transport>();
            if (transport != null) {
                return transport.getTransportType().getAnimation();
            }

            PhysicalEntityType prop = mHumanSaveState.ActivePropRightHand.Value;

            if (prop == null) {
                prop = mHumanSaveState.ActivePropLeftHand.Value;
            }

            if (prop != null) {
                if (prop.hasAnyFlag(EntityFlags.Heavy)) {
                    // Heavy props are cast to ResourceType here, so a heavy prop of any other type
                    // throws.
                    ResourceType propResource = (ResourceType)prop;
                    if (propResource.getSubCategory() == SubCategory.Raw) {
                        return AnimationType.CarryingOre;
                    }

                    return AnimationType.CarryingHeavy;
                } else if (prop.hasAnyFlag(EntityFlags.Tool)) {
                    // getEfficiencyRatio only returns 1.0 or 0.5, so this test is true exactly
                    // when some stat is critical.
                    if (getEfficiencyRatio() < 0.75f) {
                        return AnimationType.MovingWounded;
                    }

                    return AnimationType.CarryingLight;
                } else if (prop.hasAnyFlag(EntityFlags.OveheadAnimation)) {
                    return AnimationType.CarryingWater;
                }

                return AnimationType.Carrying;
            }

            if (getEfficiencyRatio() < 0.75f) {
                return AnimationType.MovingWounded;
            }

            return AnimationType.Moving;
        }

        /// <summary>
        /// Returns true when a resource slot holds something the current task neither requires nor
        /// lists as optional, and false when there is no task.
        /// </summary>
        public bool hasAnyTaskIrrelevantResources() {
            Task task = mHumanSaveState.Task.Value;
            if (task != null) {
                var requiredMaterials = task.getRequiredMaterials();
                var optionalMaterials = task.getOptionalMaterials();

                SlotStorage slotStorage = mPhysicalEntitySaveState.SlotStorage;

                int slotCount = slotStorage.getSlotCount();
                for (int i = 0; i < slotCount; i++) {
                    Slot slot = slotStorage.getSlot(i);
                    if (slot.getSlotType() == SlotType.Resource) {
                        if (slot.getAmount() > 0) {
                            EntityType entityType = slot.getEntity(0).getEntityType(); //All entities in a slot should be the same
                            if (requiredMaterials.getAmount(entityType) == 0 && (optionalMaterials == null || optionalMaterials.getAmount(entityType) == 0)) {
                                return true;
                            }
                        }

                    }
                }
            }

            return false;
        }

        public virtual void onArrivedSettlement() {

        }

        /// <summary>
        /// One cooldown entry for a structure type blocks morale recovery there until tick removes
        /// that entry.
        /// </summary>
        public bool canRecoverMoraleOnStructure(StructureType structureType) {
            var cooldowns = mHumanSaveState.StructureMoraleCooldowns;
            int count = cooldowns.Count;
            for (int i = 0; i < count; ++i) {
                if (cooldowns[i].getStructureType() == structureType) {
                    return false;
                }
            }

            return true;
        }

        public void addMoraleCooldown(StructureType structureType) {
            mHumanSaveState.StructureMoraleCooldowns.Add(new StructureMoraleCooldown(structureType));
        }




        public Resource findWeapon() {
            // Hunting tools are preferred and fighting tools are the fallback, which is the
            // reverse of the order used in setAutoToolProp.
            Resource weapon = findTool(ResourceAttribute.Hunting, false);
            if (weapon == null) {
                weapon = findTool(ResourceAttribute.Fighting, false);
            }

            return weapon;
        }



        public bool areStatsOptimal() {
            return isStatOptimal(mHealth) && isStatOptimal(mMorale) && isStatOptimal(mRest) && isStatOptimal(mNutrition) && isStatOptimal(mHydration) && isStatOptimal(mTemperature);
        }

        /// <summary>
        /// The ratio is all or half: 1.0 when no stat is critical, and 0.5 when one or more are,
        /// however many that is.
        /// </summary>
        public override float getEfficiencyRatio() {
            if (!isStatCritical(mHealth) && !isStatCritical(mMorale) && !isStatCritical(mRest) && !isStatCritical(mNutrition) && !isStatCritical(mHydration) && !isStatCritical(mTemperature)) {
                return 1.0f;
            }

            return 0.5f;
        }

        public Resource getOutfit() {
            return findItem(SlotType.Clothing);
        }

        //Will include in the count the transport attached
        public int getContainedAmountInSlotsOrTransport(PhysicalEntityType entityType) {
            int sum = getContainedAmount(entityType);
            Transport transport = getCurrentTransport();
            if(transport != null) {
                sum += transport.getContainedAmount(entityType);
            }

            return sum;
        }

        //For logging purposes
        public override string ToString() {
            return getName();
        }



        protected override SfxDefinition getDeathSound() {
            // A young human gets the child sound whatever the gender. Otherwise the sound depends
            // on gender.
            if(mBeingSaveState.Age == Age.Young) {
                return AudioList<AudioListGame>.Instance.DeathChild;
            } else if(mBeingSaveState.Gender == Gender.Female) {
                return AudioList<AudioListGame>.Instance.DeathFemale;
            }

            return AudioList<AudioListGame>.Instance.DeathMale;
        }

        //From Being
        public override SfxDefinition getIdleSound(out float chance) {
            // The chance is always HumanIdleChance. Only the sound varies, chosen by age first and
            // then gender.
            chance = AudioList<AudioListGame>.Instance.HumanIdleChance;
            if (mBeingSaveState.Age == Age.Young) {
                return AudioList<AudioListGame>.Instance.IdleChild;
            } else if (mBeingSaveState.Gender == Gender.Female) {
                return AudioList<AudioListGame>.Instance.IdleFemale;
            }

            return AudioList<AudioListGame>.Instance.IdleMale;
        }

        public SfxDefinition getVictorySound() {
            if (mBeingSaveState.Gender == Gender.Female) {
                return AudioList<AudioListGame>.Instance.VictoryMale;
            }

            return AudioList<AudioListGame>.Instance.VictoryMale;
        }


        /// <summary>
        /// Any single failing check blocks automatic assignment. Thirst is the only need checked,
        /// and a recent direct command also blocks it.
        /// </summary>
        public bool canBeAssignedTask() {
            if (!areTasksAllowed()) {
                return false;
            }

            if (hasToDrink()) {
                return false;
            }

            if (hadDirectTaskRecently()) {
                return false;
            }

            if (isDead()) {
                return false;
            }

            if (!isActive()) {
                return false;
            }

            if (getTask() != null) {
                return false;
            }

            return true;
        }

        public void detachVeryHeavyTransport() {
            PhysicalEntity attachedEntity = getAttachedEntity();
            // Everything attached is detached, but only when the attached entity is very heavy.
            if (attachedEntity != null && attachedEntity.hasAnyFlag(EntityFlags.VeryHeavy)) {
                detachAll();
            }
        }

        public void dropHeavyItemsAndTransport() {
            // The prop is refreshed after dropping items, so that the hand no longer shows what
            // was dropped.
            detachAll();
            dropItems(SlotType.Resource, EntityFlags.Heavy);
            setAutoResourceProp();
        }

        public void dropHeavyItemsOnly() {
            dropItems(SlotType.Resource, EntityFlags.Heavy);
            setAutoResourceProp();
        }

        /// <summary>
        /// While something is attached, all props are cleared. Otherwise the human shows a heavy
        /// resource first, then any other resource, and only then a tool.
        /// </summary>
        public void setAutoResourceProp() {
            if (getAttachedEntity() == null) {
                Resource heavyResource = (Resource)findItem(EntityFlags.Heavy);
                if (heavyResource != null) {
                    setActiveProp(heavyResource.getResourceType());
                } else {                 
                    Resource resource = findItem(SlotType.Resource);
                    if (resource != null) {
                        setActiveProp(resource.getResourceType());
                    } else {
                        setAutoToolProp();
                    }
                }
            } else {
                setActiveProp(null);
            }
        }

        public void resetWalkAnimation() {
            BeingStateMoving stateMoving = mBeingSaveState.BeingState as BeingStateMoving;
            if (stateMoving != null) {
                stateMoving.resetWalkAnimation();
            }
        }

        public void setAutoToolProp() {
            if (getAttachedEntity() == null) {
                // Fighting tools are preferred over hunting tools here. With neither, the hands
                // are emptied.
                Resource resource = findTool(ResourceAttribute.Fighting, false);
                if (resource == null) {
                    resource = findTool(ResourceAttribute.Hunting, false);
                }
                if (resource != null) {
                    setToolProp(resource.getResourceType());
                } else {
                    setActiveProp(null);
                }
            } else {
                setActiveProp(null);
            }
        }

        public bool canCarryResource(Resource resource) {
            // Very heavy resources can never be carried. Young humans also cannot carry heavy
            // ones, or any resource farther than 200 units away, since the squared distance limit
            // is 40000 = 200².
            if (resource.hasAnyFlag(EntityFlags.VeryHeavy)) {
                return false;
            }

            if (mBeingSaveState.Age == Age.Young) {
                if (resource.hasAnyFlag(EntityFlags.Heavy)) {
                    return false;
                }
                if ( (resource.getPosition() - getPosition()).sqrMagnitude > 40000f) {
                    return false;
                }
            }

            return true;
        }

        public bool loadResources(Resource resource, EntityList<PhysicalEntity> secondaryTargets, float secondaryTargetRadius) {
            Transport transport = getCurrentTransport();
            bool loaded = false;
            // Items go into the current transport if there is one, and into the human's own
            // resource slots if not.
            if (transport != null) {
                loaded = transport.loadResourceFromStructureOrGround(resource, SlotType.Count);
            } else {
                loaded = loadResourceFromStructureOrGround(resource, SlotType.Resource);
            }

            // Nearby items are added only after the main target has loaded. An unlocked secondary
            // target is taken when its squared distance is under the squared radius, for example
            // under 25 for a radius of 5.
            if (loaded) {
                //Load transport to fullest with any resources that might be near us
                if (secondaryTargets != null) {
                    for (int i = 0; i < secondaryTargets.Count; i++) {
                        // The cast expects every secondary target to be a Resource; null entries
                        // are skipped.
                        Resource possibleResource = (Resource)secondaryTargets[i];

                        if (possibleResource != null && !possibleResource.isLocked()) {
                            if ((possibleResource.getPosition() - getPosition()).sqrMagnitude < secondaryTargetRadius * secondaryTargetRadius) {
                                if (transport != null) {
                                    transport.loadResourceFromStructureOrGround(possibleResource, SlotType.Count);
                                } else {
                                    loadResourceFromStructureOrGround(possibleResource, SlotType.Resource);
                                } 
                            }
                        }
                    }
                } 

                if (transport != null) {
                    // Transport props are updated once after all loading, not once per item.
                    transport.updateProps();
                }
            }


            return loaded;
        }

        public bool hasSpaceLeftForResources() {
            Transport transport = getCurrentTransport();

            // With a transport only the transport's slots count. Carrying a heavy item on foot
            // means there is no space left.
            if (transport != null) {
                return transport.anyEmptySlots(SlotType.Resource);
            } else if (containsAny(EntityFlags.Heavy)) {
                return false;
            }

            return anyEmptySlots(SlotType.Resource);
        }

        public bool isCooking() {
            return mBeingSaveState.BeingState is BeingStateCooking;
        }

        public bool hasToolsAttribute(ResourceAttribute attribute) {
            if (getAge() > Age.Young) { //Young humans can't use tools
                int slotCount = getSlotCount();
                for (int i = 0; i < slotCount; ++i) {
                    Slot slot = getSlot(i);
                    if (slot.getSlotType() == SlotType.Tool) { //Only tools for now, clothing is separate
                        // Any Tool-slot resource whose attribute value is above zero is enough.
                        Resource resource = slot.getResource();
                        if (resource != null) {
                            if (resource.getResourceType().getAttribute(attribute) > 0) {
                                return true;
                            }
                        }
                    }

                }
            }

            return false;
        }

        public int getToolsAttribute(ResourceAttribute attribute) {
            // Unlike hasToolsAttribute, this has no age check and also counts clothing slots. It
            // returns 0 when nothing has the attribute.
            int bestValue = 0;
            int slotCount = getSlotCount();
            for (int i = 0; i < slotCount; ++i) {
                Slot slot = getSlot(i);
                SlotType slotType = slot.getSlotType();
                if (slotType == SlotType.Tool || slotType == SlotType.Clothing) {
                    Resource resource = slot.getResource();
                    if (resource != null) {
                        int value = resource.getResourceType().getAttribute(attribute);
                        if (value > bestValue) {
                            bestValue = value;
                        }
                    }
                }

            }
            
            return bestValue;
        }

        public float getToolSpeedFactor(ResourceAttribute attribute) {
            // Callers need a non-zero tool level, because a level of 0 throws. Level n reads
            // AttributeSpeeds[n - 1], so level 1 uses the first entry.
            int toolLevel = getToolsAttribute(attribute);
            if(toolLevel == 0) {
                throw new System.Exception("Can not get speed factor for attribute: " + attribute + ", for being: " + this);
            }

            return GameplayConstants.AttributeSpeeds[toolLevel - 1];
        }

        public override GameObject getCollisionModel() {
            return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, "Default");
        }

        public override bool hasFlatOrientation() {
            return true;
        }
        public override float getCombatDistance() {
            return 50;
        }

        public override bool isSimilar(PhysicalEntity physicalEntity) {
            // Non-humans are never similar. Humans are similar when they share a team, are both
            // alive or both dead, and are both young or both adult or older. A young human and an
            // adult are not similar.
            Human human = physicalEntity as Human;
            if (human == null) {
                return false;
            }

            if (human.getTeam() != getTeam()) {
                return false;
            }

            if (human.isAlive() != isAlive()) {
                return false;
            }

            
            if (getAge() == Age.Young && human.getAge() == Age.Young) {
                return true;
            }

            if (getAge() >= Age.Adult && human.getAge() >= Age.Adult) {
                return true;
            }

            return false;
        }

        public override SfxDefinition3D getHitVoice() {
            if (getGender() == Gender.Male) {
                return AudioList<AudioListGame>.Instance.HitVoiceMale;
            }
            
            return AudioList<AudioListGame>.Instance.HitVoiceFemale;
        }

        public SfxDefinition3D getDoneVoice() {
            if (getGender() == Gender.Male) {
                return AudioList<AudioListGame>.Instance.DoneMale;
            } 
                
            return AudioList<AudioListGame>.Instance.DoneFemale;
        }

        public SfxDefinition3D getAttackVoice() {
            if (getGender() == Gender.Male) {
                return AudioList<AudioListGame>.Instance.AttackVoiceMale;
            }

            return AudioList<AudioListGame>.Instance.AttackVoiceFemale;
        }

        public SfxDefinition3D getBattlecry() {
            if (getGender() == Gender.Male) {
                return AudioList<AudioListGame>.Instance.BattlecryMale;
            }

            return AudioList<AudioListGame>.Instance.BattlecryFemale;
        }

        public void playBattlecrySound(PhysicalEntity target) {
            // The cry is only considered for targets beyond BattlecryDistance, and even then it
            // plays by a random draw against BattlecryChance.
            if ((getPosition() - target.getPosition()).magnitude > BattlecryDistance) {
                if (RandomGenerator.Instance.randomBool(AudioList<AudioListGame>.Instance.BattlecryChance)) {
                    SfxPlayer.Instance.play3D(getBattlecry(), getPosition());
                }
            }
        }

        /// <summary>
        /// Style must be at least 1 in every case. Above 20 degrees, Warmth must be exactly 1;
        /// below 10 it must be exactly 2; from 10 to 20 inclusive, any Warmth of at least 1 passes.
        /// So Warmth 2 passes at 15 degrees but fails at 25. Without an outfit the result is false.
        /// </summary>
        public bool isWearingRightOutfit() {
            Resource outfit = getOutfit();
            if (outfit != null) {
                float temperature = SeasonManager.CurrentInstance.getTemperature();
                if (temperature > 20f) {
                    return getToolsAttribute(ResourceAttribute.Style) >= 1 && getToolsAttribute(ResourceAttribute.Warmth) == 1;
                } else if (temperature < 10f) {
                    return getToolsAttribute(ResourceAttribute.Style) >= 1 && getToolsAttribute(ResourceAttribute.Warmth) == 2; //Having two is always safe 
                }

                return (getToolsAttribute(ResourceAttribute.Style) >= 1) && (getToolsAttribute(ResourceAttribute.Warmth) >= 1);
            }

            return false;
        }

        public bool canGoGetResourcesToStore() {
            return mBeingSaveState.BeingState.canGoGetResourcesToStore();
        }


        public bool isUnproductive() {
            return mBeingSaveState.BeingState.isUnproductive();
        }

        protected virtual OutfitColorSet getOutfitColorSet() {
            // The color set comes from the outfit's own set, or else the human type's set for the
            // outfit's era. Without an outfit it is the human type's set for the current super
            // era.
            Resource outfit = getOutfit();
            if (outfit != null) {
                OutfitColorSet outfitColorSet = outfit.getResourceType().getOutfitColorSet();
                if (outfitColorSet != null) {
                    return outfitColorSet;
                }
                return getHumanType().getOutfitColorSet(outfit.getResourceType().getOutfitEra());
            }
            return getHumanType().getOutfitColorSet(KnowledgeManager.CurrentInstance.getSuperEra());
        }

        public override Vector3 getMissileTarget() {
            Vector3 missileTarget = getCenter();
            // Active humans are aimed at a quarter of their height above the center; inactive ones
            // are aimed at the center.
            if(isActive()) {
                missileTarget.y += getHeight() * 0.25f;
            }

            return missileTarget;
        }

        public bool hadDirectTaskRecently() {
            return mHumanSaveState.DirectTaskCooldown > 0;
        }
        public void onDirectCommand() {
            mHumanSaveState.DirectTaskCooldown = DirectTaskCooldownTime;
            // Besides restarting the cooldown, a direct command sets WanderTime to 30 seconds, the
            // same value getWanderPeriod returns.
            mBeingSaveState.WanderTime = 30.0f;
        }

        public bool isNearOtherPerformer() {
            // Convenience overload that discards the performer that was found.
            Human dummy = null;
            return isNearOtherPerformer(ref dummy);
        }

        /// <summary>
        /// Finds the first other performer of the same task within 2 units. nearPerformer is left
        /// unchanged when the result is false, and the check needs at least two performers.
        /// </summary>
        public bool isNearOtherPerformer(ref Human nearPerformer) {
            Task task = getTask();
            if (task != null  && task.getPerformerCount() > 1) {
                int performerCount = task.getPerformerCount();
                for (int i = 0; i < performerCount; i++) {
                    Human performer = task.getPerformer(i);
                    if (performer != this) {
                        if (performer.distance(this) < 2.0f) {
                            nearPerformer = performer;
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        public override OrientedVolume calculateBoundingVolume() {
            BoundingBox boundingBox = null;
            if (mBeingSaveState.Age == Age.Young) {
                boundingBox = new BoundingBox(new Vector3(0, 0, 0), new Vector3(1.7f, 0.5f, 0.5f));
            } else {
                boundingBox = new BoundingBox(new Vector3(0.15f, 0, 0), new Vector3(1.8f, 0.6f, 0.6f)); //Spine is slightly bent 
            }

            // The box is tied to the spine_2 bone's transform, so the volume follows the animated
            // body rather than the root.
            GameObject spine = getGameObject().GetComponentInChildren<SkinnedMeshRenderer>().findBone("spine_2").gameObject;
            if (spine == null) {
                throw new GameException("Could not find spine in human: " + this);
            }


            return new OrientedVolume(spine.transform, boundingBox);
        }

        public void setBehaviourFlags(BehaviorFlags flags) {
            mHumanSaveState.BehaviorFlags = flags;
        }

        public bool hasAnyBehaviorFlag(BehaviorFlags flags) {
            // True when any of the given bits is set. For example, stored flags A|B tested against
            // B gives true.
            return (mHumanSaveState.BehaviorFlags & flags) != BehaviorFlags.None;
        }



        public override float getWanderPeriod() {
            return 30.0f;
        }

        public void attack(PhysicalEntity target) {
            ResourceType fightingTool = findToolType(ResourceAttribute.Fighting);
            ResourceType huntingTool = findToolType(ResourceAttribute.Hunting);
            // A melee attack needs a fighting tool and a target inside melee range. Failing that,
            // a hunting tool gives a ranged attack at any distance. With neither, the human goes
            // idle, including when only an out-of-range fighting tool is held.
            bool isMeleeAttack = (fightingTool != null) && distance(target) < getMeleeAttackRange(target, fightingTool);
            if (isMeleeAttack && fightingTool != null) {
                setState(BeingStateAttackingMelee.create(target));
            } else if (huntingTool != null) {
                setState(BeingStateAttackingRanged.create(target));
            } else {
                setIdle(AnimationType.Count);
            }
        }




        //For now the distribution should be the same throughout the day to have more consistency in generating units
        protected override float getPregnancyChance() {
            // The being type's base chance is scaled by the settlement's current birth factor.
            return getBeingType().getPregnancyChance() * SettlementManager.CurrentInstance.getBirthFactor();
        }
    }
}
