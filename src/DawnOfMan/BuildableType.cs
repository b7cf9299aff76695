/*
 * Loads a buildable structure type from a data path. load first takes the prefab beside the data
 * file, then numbered Variant folders. It wraps each one in a BuildableVariantData and then reads
 * the structure's tuning values into a private State. BuildableVariantData.create resolves one
 * prefab and its optional construction, damage, fill and wall-shape prefabs, plus regular and snow
 * textures that fall back to the prefab's own material or to black. Partial models are child
 * objects tagged like "(Construction:25)"; their number is compared with progress, condition or
 * fill to pick what to show, with the full model as fallback. Callers pass a variant index and,
 * for walls, a WallModel, where WallModel.Count means no wall shape.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine; 
using MeldeMex;

namespace DawnOfMan
{
    /* A structure that can be build.
     */
    public abstract class BuildableType : PhysicalEntityType
    {
        /// <summary>
        /// Tuning values that load fills through Deserializer.deserializePath; the initializers and
        /// constructor set the values held before that call.
        /// </summary>
        private class State
        {
            public State()
            {
                // Build time starts at 10 seconds and decay time at 0 seconds, while Costs starts
                // null, so users of getCosts must handle a null result.
                BuildTime = new TimeValue(10.0f, TimeUnit.Seconds);
                Costs     = null;
                ConditionDecayTime = new TimeValue(0.0f, TimeUnit.Seconds);
            }

            public EntityAmounts Costs;
            public TimeValue     BuildTime;
            public TimeValue     ConditionDecayTime;
            public int           PeoplePerBuildTask        = 10;   // people needed per build task
            public int           MaxBuilders               = 3;    // max people that can be working on a build task
            public float         ExclusionDistance         = 10.0f;
            public EntityFlags   ExclusionFlags            = EntityFlags.None;
            public float         ExtraConstructionDistance = 0.0f;
            public int           RotationAngle             = 90;
        };

        /// <summary>
        /// Order matters: the base class loads first, then the variant models, then this type's own
        /// State values.
        /// </summary>
        public  override        void     load(string path)
        {
            base.load(path);

            // The file name without extension is the id used in prefab and texture names, and dir
            // is the folder of the first variant; e.g. path "a/b/hut.x" gives id "hut" and dir
            // "a/b".
            string id   = System.IO.Path.GetFileNameWithoutExtension(path);
            string dir  = System.IO.Path.GetDirectoryName(path);

            List<BuildableVariantData> variants = new List<BuildableVariantData>();
            // The unsuffixed variant in dir itself is optional; when it is missing, Variant1 ends
            // up at index 0.
            BuildableVariantData variant = BuildableVariantData.create(dir, id, "");
            if( variant != null )
            {
                variants.Add(variant);
            }
             
            // Scans dir/Variant1, dir/Variant2 and so on with suffix "1", "2" and so on, stopping
            // at the first folder without a prefab; e.g. with Variant1 and Variant3 present, only
            // Variant1 is loaded.
            int variantIndex = 1;
            while( true )
            {
                variant = BuildableVariantData.create(dir + "/Variant" + variantIndex, id, variantIndex.ToString());
                if( variant != null )
                {
                    variants.Add(variant);
                }
                else
                {
                    break; 
                }
                ++variantIndex;
            }

            // At least one variant must exist, which keeps index 0 valid for hasFillModel and for
            // callers passing variant 0.
            if( variants.Count == 0 )
            {
                throw new Exception("Could not find any models for structure: " + path);
            }

            // mModels holds each variant's main prefab at the same index as its entry in
            // mVariants.
            mVariants = variants.ToArray();
            mModels   = new GameObject[mVariants.Length];
            for( int i=0; i<mVariants.Length; ++i )
            {
                mModels[i] = mVariants[i].getModel();
            }

            // Looks up the current mState.RotationAngle in ValidRotationAngles and throws
            // GameException when it is not listed.
            if( System.Array.IndexOf(ValidRotationAngles, mState.RotationAngle) == -1 )
            {
                throw new GameException("Invalid rotation anngle in " + getId() + ": " + mState.RotationAngle);
            }

            Deserializer.deserializePath(path, mState);
        }

        public  float                getBuildTime() { return mState.BuildTime.Value; }
        public  EntityAmounts        getCosts() { return mState.Costs; }

        /// <summary>
        /// Extends the base tooltip with the short description label and, when present, a costs
        /// label.
        /// </summary>
        public  override        GuiLayout getTooltipLayout()
        {
            GuiLayout layout = base.getTooltipLayout();

            GuiLabel descriptionLabel = new GuiLabel(getShortDescription(),
                                                     GuiElementSize.Small,                                                       
                                                     GuiFlags.AutoHeight, 
                                                     GuiConstants.getAdjustedSize(320.0f));
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            layout.add( descriptionLabel );

            // Costs may be null (its default) or empty; the costs label is added only when it has
            // at least one entry.
            if( mState.Costs != null &&
                mState.Costs.getEntryCount() > 0 )
            {
                layout.add( new GuiCostsLabel(mState.Costs, false) );
            }

            return layout;
        }

        // Gets the construction model of the structure for the specified progress, if any.
        public GameObject getConstructionModel(float progress, int variant, WallModel wallModel = WallModel.Count)
        {
            // variant must be a valid index into mVariants; the array itself throws otherwise.
            return mVariants[variant].getConstructionModel(progress, wallModel);
        }

        // Gets the damaged model of the structure for the specified building condition, if any.
        public GameObject getDamagedModel(float condition, int variant)
        {
            return mVariants[variant].getDamagedModel(condition);
        }

        // Gets the fill model of the structure for the specified fill, if any.
        public GameObject getFillModel(int fill, int variant)
        {
            return mVariants[variant].getFillModel(fill);
        }

        public BuildableVariantData getVariantData(int i)
        {
            return mVariants[i];
        }

        /// <summary>
        /// WallModel.Count selects the main prefab; any other value returns that wall-shape prefab,
        /// which is null when none was found at load.
        /// </summary>
        public GameObject getModel(int variant, WallModel wallModel)
        {
            BuildableVariantData data = mVariants[variant];
            if( wallModel == WallModel.Count )
            {
                return data.getModel();
            }
            else
            {
                return data.getWallModel(wallModel);
            }
        }

        /// <summary>
        /// Only the first variant is checked. The result is true whenever a fill prefab exists,
        /// even if it had no tagged children.
        /// </summary>
        public bool hasFillModel()
        {
            return mVariants[0].hasFillModel();
        }

        public float getConditionDecayTime()
        {
            return mState.ConditionDecayTime.Value;
        }

        public int getPeoplePerBuildTask()
        {
            return mState.PeoplePerBuildTask;
        }

        public int getMaxBuilders()
        {
            return mState.MaxBuilders;
        }

        public EntityFlags getExclusionFlags()
        {
            return mState.ExclusionFlags;
        }

        public float getExclusionDistance()
        {
            return mState.ExclusionDistance;
        }

        public float getExtraConstructionDistance()
        {
            return mState.ExtraConstructionDistance;
        }

        public abstract BuildableCategory getCategory();

        public int getRotationAngle()
        {
            return mState.RotationAngle;
        }

        private         BuildableVariantData[] mVariants;
        /// <summary>
        /// Created with defaults up front so load can validate and deserialize into it.
        /// </summary>
        private         State                  mState = new State();

        /// <summary>
        /// Rotation angles, in degrees, that load accepts.
        /// </summary>
        private static  int[]                  ValidRotationAngles = new int[]{ 0, 45, 90, 180 };
    }

    
    /* A variant of a structure. Most structures will have a single variant
     * (0) although it's possible to have more than one. All the variants
     * behave the same but use a different mesh and set of textures.
     */
    public class BuildableVariantData
    {
        public                                      BuildableVariantData()
        {
        }

        /// <summary>
        /// Builds one variant from variantPath, or returns null when its main prefab cannot be
        /// loaded, which load uses to end its scan.
        /// </summary>
        public static                               BuildableVariantData create(string variantPath, string id, string suffix)
        {
            // e.g. suffix "1" gives "Prefab" + the id passed through lowerCaseToCamelCase + "1",
            // loaded from variantPath.
            string prefabName  = "Prefab" + MeldeMex.Util.lowerCaseToCamelCase(id) + suffix;
            string prefabPath  = variantPath + "/" + prefabName;
            GameObject prefab = ResourceUtil.tryLoad<GameObject>(prefabPath);
            if( prefab != null )
            {
                BuildableVariantData variant = new BuildableVariantData();

                // The shared material of the first Renderer found in the prefab hierarchy supplies
                // the fallback albedo and normal textures.
                Material material = prefab.GetComponentInChildren<Renderer>().sharedMaterial;

                Texture albedoTexture = material.mainTexture;
                Texture normalTexture = material.GetTexture(ShaderId.Normal);
                Texture blackTexture  = Texture2D.blackTexture;

                variant.mModel = prefab;
                // Each partial-model prefab is optional: a missing one leaves null here, and
                // getPartialModel then falls back to the full model.
                variant.mConstructionModels = variant.loadPartialModels(prefabPath + "Construction", "Construction");
                variant.mDamagedModels      = variant.loadPartialModels(prefabPath + "Damaged", "Condition");
                variant.mFillModels         = variant.loadPartialModels(prefabPath + "Fill", "Fill");

                // Wall-shape prefabs go into slots indexed by their WallModel value; missing ones
                // stay null.
                variant.mWallModels[(int)WallModel.Diagonal] = ResourceUtil.tryLoad<GameObject>(prefabPath + "Diagonal");
                variant.mWallModels[(int)WallModel.Corner90] = ResourceUtil.tryLoad<GameObject>(prefabPath + "Corner90");
                variant.mWallModels[(int)WallModel.Triple]   = ResourceUtil.tryLoad<GameObject>(prefabPath + "Triple");
                variant.mWallConstructionModels[(int)WallModel.Diagonal] = variant.loadPartialModels(prefabPath + "DiagonalConstruction", "Construction");
                variant.mWallConstructionModels[(int)WallModel.Corner90] = variant.loadPartialModels(prefabPath + "Corner90Construction", "Construction");
                variant.mWallConstructionModels[(int)WallModel.Triple]   = variant.loadPartialModels(prefabPath + "TripleConstruction", "Construction");

                // Texture files use the raw id, not the camel-cased prefab name; e.g. id "hut" and
                // suffix "1" give "hut1_albedo" or "hut1_snow_albedo" under variantPath.
                string textureBasePath = variantPath + "/" + id + suffix;
                loadTexture(variant.mAlbedoTextures,   TextureSet.Regular, textureBasePath + "_albedo",   albedoTexture);
                loadTexture(variant.mNormalTextures,   TextureSet.Regular, textureBasePath + "_normal",   normalTexture);
                loadTexture(variant.mDataTextures,     TextureSet.Regular, textureBasePath + "_data",     blackTexture);
                loadTexture(variant.mSpecularTextures, TextureSet.Regular, textureBasePath + "_specular", blackTexture);

                // The Snow slots fall back to the material or black textures, never to the regular
                // files loaded above.
                loadTexture(variant.mAlbedoTextures,   TextureSet.Snow, textureBasePath + "_snow_albedo",   albedoTexture);
                loadTexture(variant.mNormalTextures,   TextureSet.Snow, textureBasePath + "_snow_normal",   normalTexture);
                loadTexture(variant.mDataTextures,     TextureSet.Snow, textureBasePath + "_snow_data",     blackTexture);
                loadTexture(variant.mSpecularTextures, TextureSet.Snow, textureBasePath + "_snow_specular", blackTexture);

                return variant;
            }

            return null;
        }

        /// <summary>
        /// Writes into the slot for textureSet, using defaultTexture when the file is missing; the
        /// cast throws if that default is not a Texture2D.
        /// </summary>
        private static void                         loadTexture(Texture2D[] textures, TextureSet textureSet, string path, Texture defaultTexture)
        {
            int i = (int)textureSet;
            textures[i] = ResourceUtil.tryLoad<Texture2D>(path);
            if( textures[i] == null )
            {
                textures[i] = (Texture2D)defaultTexture;
            }            
        }

        /// <summary>
        /// Returns null when no prefab exists at path, but an empty array when the prefab exists
        /// without tagged children.
        /// </summary>
        private         PartialModel[]              loadPartialModels(string path, string tag)
        {
            GameObject prefab = ResourceUtil.tryLoad<GameObject>(path);
            if( prefab != null )
            {
                return loadPartialModels(prefab, tag);
            }

            return null;
        }

        /// <summary>
        /// Scans only direct children, keeping their order, and collects those whose name holds
        /// "(tag:" with the number that follows.
        /// </summary>
        private         PartialModel[]              loadPartialModels(GameObject gameObject, string tag)
        {
            List<PartialModel> partialModels = new List<PartialModel>();

            int childCount = gameObject.transform.childCount;
            string tagString = "(" + tag + ":";

            for( int i=0; i<childCount; ++i )
            {
                GameObject go = gameObject.transform.GetChild(i).gameObject;
                if( go.name.Contains(tagString) )
                {
                    //
                    // example: Construction (AddRoomPlank:25)
                    //                        ^ ratio
                    //
                    string   ratioPart   = go.name.Split(new char[] { ':' })[1];
                    // Trace for that example: splitting on ':' gives "25)", splitting that on ')'
                    // gives "25", and int.Parse throws if the text is not an integer.
                    string[] ratioTokens = ratioPart.Split(new char[] { ')' });
                    partialModels.Add(new PartialModel(go, int.Parse(ratioTokens[0])));

                    // Only the x scale is checked; a model scaled outside 0.95 to 1.05 raises a
                    // warning but is still kept.
                    float scale = go.transform.localScale.x;
                    if( scale < 0.95f ||
                        scale > 1.05f )
                    {
                        ErrorManager.visualWarning("Model " + go.name + ", has scale: " + go.transform.localScale.x, 120.0f);
                    }
                }
            }

            return partialModels.ToArray();
        }

        /// <summary>
        /// For a wall shape, uses that shape's construction list, and passes wallModel so the
        /// fallback is the wall prefab, not the main model.
        /// </summary>
        public          GameObject                  getConstructionModel(float progress, WallModel wallModel)
        {
            PartialModel[] models = mConstructionModels;
            if( wallModel != WallModel.Count )
            {
                models = mWallConstructionModels[(int)wallModel];
            } 

            return getPartialModel(models, progress, wallModel);
        }

        public          GameObject                  getDamagedModel(float condition)
        {
            return getPartialModel(mDamagedModels, condition);
        }

        public          GameObject                  getFillModel(int fill)
        {
            return getPartialModel(mFillModels, fill);
        }

        /// <summary>
        /// Used for construction progress and damage condition. Only when ratio is below 1 does it
        /// return the first entry whose getRatio() is at least ratio, so the child order of the
        /// prefab decides which entry matches. At 1 or above, or with no list or no match, it
        /// returns the wall prefab for a wall shape, else the main model.
        /// </summary>
        public          GameObject                  getPartialModel(PartialModel[] partialModels, float ratio, WallModel wallModel = WallModel.Count)
        {
            if( partialModels != null &&
                ratio < 1.0f )
            {
                if( partialModels != null )
                {
                    int modelCount = partialModels.Length;
                    for( int i=0; i<modelCount; ++i)
                    {
                        if( partialModels[i].getRatio() >= ratio )
                        {
                            return partialModels[i].getModel();
                        }
                    }
                }
            }

            if( wallModel != WallModel.Count )
            {
                return mWallModels[(int)wallModel];
            }

            return mModel;
        }

        /// <summary>
        /// Used for fill amounts. It has no upper cutoff and returns the first entry whose
        /// getAmount() is at least amount; e.g. entries 2 then 5 give the second model for amount 3
        /// and the full model for amount 6.
        /// </summary>
        public          GameObject                  getPartialModel(PartialModel[] partialModels, int amount, WallModel wallModel = WallModel.Count)
        {
            if( partialModels != null )
            {
                if( partialModels != null )
                {
                    int modelCount = partialModels.Length;
                    for( int i=0; i<modelCount; ++i)
                    {
                        if( partialModels[i].getAmount() >= amount )
                        {
                            return partialModels[i].getModel();
                        }
                    }
                }
            }

            if( wallModel != WallModel.Count )
            {
                return mWallModels[(int)wallModel];
            }

            return mModel;
        }

        public          GameObject                  getModel()
        {
            return mModel;
        }

        public          GameObject                  getWallModel(WallModel wallModel)
        {
            return mWallModels[(int)wallModel];
        }


        public          Texture2D                   getAlbedoTexture(TextureSet textureSet)
        {
            return mAlbedoTextures[(int)textureSet];
        }


        public          Texture2D                   getNormalTexture(TextureSet textureSet)
        {
            return mNormalTextures[(int)textureSet];
        }


        public          Texture2D                   getDataTexture(TextureSet textureSet)
        {
            return mDataTextures[(int)textureSet];
        }


        public          Texture2D                   getSpecularTexture(TextureSet textureSet)
        {
            return mSpecularTextures[(int)textureSet];
        }

        /// <summary>
        /// True whenever a fill prefab was found at load, even if it had no tagged children.
        /// </summary>
        public          bool                        hasFillModel()
        {
            return mFillModels != null;
        }

        public          bool                        hasConstructionModel()
        {
            return mConstructionModels != null;
        }


        private         GameObject                  mModel;
        /// <summary>
        /// Three slots indexed by (int)WallModel for Diagonal, Corner90 and Triple.
        /// </summary>
        private         GameObject[]                mWallModels = new GameObject[3];
        private         PartialModel[]              mConstructionModels;
        /// <summary>
        /// Per wall shape, the construction stages; an entry is null when its prefab was missing.
        /// </summary>
        private         PartialModel[][]            mWallConstructionModels = new PartialModel[3][];
        private         PartialModel[]              mDamagedModels;
        private         PartialModel[]              mFillModels;

        /// <summary>
        /// Indexed by (int)TextureSet; create fills the Regular and Snow slots.
        /// </summary>
        private         Texture2D[]                 mAlbedoTextures = new Texture2D[2];
        private         Texture2D[]                 mNormalTextures = new Texture2D[2];
        private         Texture2D[]                 mDataTextures = new Texture2D[2];
        private         Texture2D[]                 mSpecularTextures = new Texture2D[2];
    }
}
