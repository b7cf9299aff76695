/*
 * Loads the shared data of entity types that exist in the world. Slots, storage restrictions,
 * health, durability, upgrade, attachment and knowledge values are deserialized from the type's
 * definition file into a private State. Animation clips and models are either gathered from
 * resources or taken from another type that the file names. load runs the base load first, then
 * deserializes, then resolves animations and models, so the reuse references are only read once
 * the file has filled them. Reused animations share the source type's array, while reused models
 * become inactive clones that can be retextured. Subclasses read mModels and mAnimations directly
 * and can override the environment, selection mode and impact particle getters.
 */
using MeldeMex;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class PhysicalEntityType : EntityType
    {
        /// <summary>
        /// Prefix used to build clip names. loadAnimations sets it to this type's id; when
        /// animations are reused it takes the source type's value instead.
        /// </summary>
        protected string mAnimationId = null;
        /// <summary>
        /// Indexed by (int)AnimationType. It stays at its previous value, null by default, when
        /// loadAnimations finds no base clip for any animation type.
        /// </summary>
        protected AnimationVariants[] mAnimations;
        /// <summary>
        /// Filled here only when models are reused; otherwise it stays null unless a subclass sets
        /// it, and getModel then returns null.
        /// </summary>
        protected GameObject[] mModels = null;

        /// <summary>
        /// Filled by the deserializer in load; the field initializers in State are the defaults for
        /// anything the definition file leaves out.
        /// </summary>
        private State mState = new State();

        private class State
        {
            public SlotDefinition[] Slots = null;
            public EntityTypeRef<EntityType>[] StorageRestrictions = null;
            public float DurabilityFactor = 1;
            /// <summary>
            /// When Value resolves to a type, load takes animations or models from that type
            /// instead of loading its own.
            /// </summary>
            public EntityTypeRef<PhysicalEntityType> ReuseAnimations = new EntityTypeRef<PhysicalEntityType>();
            public EntityTypeRef<PhysicalEntityType> ReuseModels = new EntityTypeRef<PhysicalEntityType>();
            public float MaxHealth = 100;
            public EntityTypeRef<BuildableType> Upgrade = new EntityTypeRef<BuildableType>();
            public int MaxAttachments = 1;
            public int Knowledge = 1;
        }

        public PhysicalEntityType()
        {
        }

        public override void load(string path)
        {
            base.load(path);

            // This must follow base.load and come before the reuse checks below, because those
            // checks read references that this call fills.
            MeldeMex.Deserializer.deserializePath(path, mState);

            // Fields of the source type are read as they stand at this moment, so the source must
            // already have been loaded for them to hold anything.
            PhysicalEntityType reuseAnimations = mState.ReuseAnimations.Value;
            if (reuseAnimations != null)
            {
                // The animation id is set to the source type's animation id, so callers of
                // getAnimationId look up the source type's clip names. The array is shared with the
                // source, not copied.
                mAnimationId = reuseAnimations.getAnimationId();
                mAnimations = reuseAnimations.mAnimations;
            }
            else
            {
                loadAnimations(path);
            }

            PhysicalEntityType reuseModels = mState.ReuseModels.Value;
            if (reuseModels != null)
            {
                // One slot per source model. Null source slots stay null, so the indices line up
                // with the source's getModel indices.
                int modelCount = reuseModels.mModels.Length;
                mModels = new GameObject[modelCount];
                for (int i = 0; i < modelCount; i++)
                {
                    GameObject model = null;
                    if (reuseModels.mModels[i] != null)
                    {
                        // The clone is kept inactive and parented under the entity type manager's
                        // model parent, so it works as a template and is not a visible scene
                        // object.
                        model = Object.Instantiate(reuseModels.mModels[i]);
                        model.SetActive(false);
                        model.transform.parent = TransientSingleton<EntityTypeManager>.CurrentInstance.getModelParent().transform;
                        // Swaps the source type's name in the clone name for this type's name and
                        // strips Unity's "(Clone)" suffix. For example, a source named "Stone"
                        // with a model "Stone_model" gives the clone name "Flint_model" for a type
                        // named "Flint".
                        model.name = model.name.Replace(reuseModels.getName(), mName);
                        model.name = model.name.Replace("(Clone)", "");

                        // tint model
                        Texture2D albedo = ResourceUtil.tryLoad<Texture2D>(path + "_albedo");
                        Texture2D normal = ResourceUtil.tryLoad<Texture2D>(path + "_normal");
                        if (albedo != null || normal != null)
                        {
                            // Only the first Renderer found in the clone's hierarchy is
                            // retextured. Reading Renderer.material gives the clone its own
                            // material instance, so the source model's material is left unchanged.
                            Renderer modelRenderer = model.GetComponentInChildren<Renderer>();

                            if (albedo != null)
                            {
                                modelRenderer.material.mainTexture = albedo;
                            }
                            if (normal != null)
                            {
                                // _BumpMap is the normal map property of Unity's standard shader.
                                modelRenderer.material.SetTexture("_BumpMap", normal);
                            }
                        }
                    }
                    mModels[i] = model;
                }
            }
        }

        /// <summary>
        /// For every AnimationType, collects clips from two optional prefabs beside the definition
        /// file (Prefab plus the camel-case id, and the same name with "Diagonal") and from the
        /// Animations folder. Each type gets three lists: base, female and young. mAnimations is
        /// replaced only if at least one type found a base clip; female or young clips alone do not
        /// count.
        /// </summary>
        private void loadAnimations(string path)
        {
            string resourcePath = Util.getFolderPath(path) + "/Animations/";
            mAnimationId = mId;
            AnimationVariants[] animations = new AnimationVariants[(int)AnimationType.Count];
            bool foundSome = false;
            // Built from the directory of path, so the prefab sits next to the definition file.
            string prefabPath = Path.GetDirectoryName(path) + "/Prefab" + Util.lowerCaseToCamelCase(getId());
            Animation animationEntity = getPathAnimation(prefabPath);
            Animation animationEntityDiagonal = getPathAnimation(prefabPath + "Diagonal");

            for (int animationTypeIndex = 0; animationTypeIndex < (int)AnimationType.Count; animationTypeIndex++)
            {
                AnimationType animationType = (AnimationType)animationTypeIndex;
                // The clip name is the animation id, an underscore, then the lower-case form of
                // the enum name. The same name is used as the state key in the prefabs and as the
                // file prefix in the folder.
                string animationFileName = mAnimationId + '_' + Util.camelCaseToLowerCase(animationType.ToString());
                List<AnimationClip> variants = new List<AnimationClip>();
                List<AnimationClip> variantsFemale = new List<AnimationClip>();
                List<AnimationClip> variantsYoung = new List<AnimationClip>();

                if (animationEntity != null)
                {
                    // Unity's Animation indexer returns null when no state has that name, so a
                    // prefab only contributes the animation types it actually contains.
                    AnimationState animationState = animationEntity[animationFileName];
                    if (animationState != null)
                    {
                        variants.Add(animationState.clip);
                    }
                }
                if (animationEntityDiagonal != null)
                {
                    AnimationState animationState = animationEntityDiagonal[animationFileName];
                    if (animationState != null)
                    {
                        variants.Add(animationState.clip);
                    }
                }
                // Folder clips are appended after the prefab clips, so clips from the prefabs come
                // first in the base variant list.
                loadVariants(resourcePath, animationFileName, variants);
                loadVariants(resourcePath, animationFileName + "_female", variantsFemale);
                loadVariants(resourcePath, animationFileName + "_young", variantsYoung);

                if (variants.Count > 0)
                {
                    foundSome = true;
                }
                animations[animationTypeIndex] = new AnimationVariants(variants.ToArray(), variantsFemale.ToArray(), variantsYoung.ToArray());
            }

            // When nothing is found, mAnimations keeps its earlier value rather than being set to
            // an array of empty entries.
            if (foundSome)
            {
                mAnimations = animations;
            }
        }

        /// <summary>
        /// Adds the unsuffixed clip, then tries _01, _02 and so on, stopping at the first missing
        /// number. A missing unsuffixed clip does not stop the numbered search. For example, files
        /// x, x_01, x_02 and x_04 add x, x_01 and x_02, and x_04 is never reached.
        /// </summary>
        private void loadVariants(string folderPath, string prefix, List<AnimationClip> variants)
        {
            AnimationClip standard = loadAnimation(folderPath, prefix);
            if (standard != null)
            {
                variants.Add(standard);
            }

            int count = 1;
            while (true)
            {
                AnimationClip variant = loadAnimation(folderPath, prefix + "_" + count.ToString("D2"));
                if (variant != null)
                {
                    variants.Add(variant);
                }
                else
                {
                    break;
                }
                count++;
            }
        }

        private Animation getPathAnimation(string path)
        {
            GameObject entityModel = ResourceUtil.tryLoad<GameObject>(path);
            return entityModel == null ? null : entityModel.GetComponentInChildren<Animation>();
        }

        /// <summary>
        /// A clip whose name differs from its file name, or that is not marked legacy, raises a
        /// visual warning but is still returned and used.
        /// </summary>
        private AnimationClip loadAnimation(string folderPath, string filename)
        {
            string animationPath = folderPath + filename;
            AnimationClip clip = ResourceUtil.tryLoad<AnimationClip>(animationPath);
            if (clip != null)
            {
                if (clip.name != filename)
                {
                    ErrorManager.visualWarning("Entity animation " + clip.name + ", does not match the name of the file it is in: " + filename);
                }
                if (!clip.legacy)
                {
                    ErrorManager.visualWarning("Entity animation " + clip.name + ", is not tagged as legacy: " + filename);
                }
            }
            return clip;
        }

        /// <summary>
        /// An index outside the array throws a GameException, but when no models are set at all any
        /// index returns null.
        /// </summary>
        public GameObject getModel(int index = 0)
        {
            if (mModels != null)
            {
                if (index < 0 || index >= mModels.Length)
                {
                    throw new GameException("Invalid model index " + index + " for entity: " + this);
                }
                else
                {
                    return mModels[index];
                }
            }
            else
            {
                return null;
            }
        }

        public AnimationVariants[] getAnimations()
        {
            return mAnimations;
        }

        /// <summary>
        /// Picks the AnimationVariants entry by the enum's integer value and passes age and gender
        /// through; Count is the default for both.
        /// </summary>
        public AnimationClip[] getAnimations(AnimationType animationType, Age age = Age.Count, Gender gender = Gender.Count)
        {
            return mAnimations[(int)animationType].getAnimations(age, gender);
        }

        public virtual SlotDefinition[] getSlots()
        {
            return mState.Slots;
        }

        public EntityTypeRef<EntityType>[] getStorageRestrictions()
        {
            return mState.StorageRestrictions;
        }

        public float getMaxHealth()
        {
            return mState.MaxHealth;
        }

        public virtual EnvironmentType getEnvironmentType()
        {
            return EnvironmentType.Land;
        }

        public float getDurabilityFactor()
        {
            return mState.DurabilityFactor;
        }

        public string getAnimationId()
        {
            return mAnimationId;
        }

        /// <summary>
        /// Lets subclasses know whether mModels holds clones of another type's models.
        /// </summary>
        protected bool reusesModels()
        {
            return mState.ReuseModels.Value != null;
        }

        /// <summary>
        /// Returns false both when no slots are defined and when none has the given type.
        /// </summary>
        public bool hasSlots(SlotType slotType)
        {
            if (mState.Slots != null)
            {
                int length = mState.Slots.Length;
                for (int i = 0; i < length; i++)
                {
                    if (mState.Slots[i].SlotType == slotType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds Capacity times Count for every definition of the given type. For example,
        /// definitions (capacity 5, count 2) and (capacity 3, count 1) give 13. The result is 0
        /// when there are no slots.
        /// </summary>
        public int getCapacity(SlotType slotType)
        {
            int capacity = 0;
            if (mState.Slots != null)
            {
                int length = mState.Slots.Length;
                for (int i = 0; i < length; i++)
                {
                    SlotDefinition slots = mState.Slots[i];
                    if (slots.SlotType == slotType)
                    {
                        capacity += slots.Capacity * slots.Count;
                    }
                }
            }
            return capacity;
        }

        public BuildableType getUpgrade()
        {
            return mState.Upgrade.Value;
        }

        /// <summary>
        /// The Draught flag overrides the deserialized value with a fixed 2.
        /// </summary>
        public int getMaxAttachments()
        {
            if (hasAnyFlag(EntityFlags.Draught))
            {
                return 2;
            }
            return mState.MaxAttachments;
        }

        public virtual SelectionMode getSelectionMode()
        {
            return SelectionMode.Circle;
        }

        public int getKnowledge()
        {
            return mState.Knowledge;
        }

        public virtual GameObject getImpactParticles()
        {
            return GlobalResources.getParticles(GlobalParticles.StructureImpact);
        }
    }
}
