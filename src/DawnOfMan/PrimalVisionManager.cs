/*
 * Drives a toggleable vision mode that fades a post effect in and out and, once fully faded in,
 * recolors animals, mines, resources, transports, residents, raiders, minable deposits, work areas
 * and some tree models with flat highlight materials. toggle flips mEnabled and calls enable or
 * disable; update then moves mTransition toward 1 or 0 and pushes the value to the post-effect
 * material. Reaching 1 triggers onTransitionDone, which performs the swap. disable undoes the swap
 * at once through restoreMaterials while the post effect keeps fading, and reaching 0 turns the
 * post effect off. The original materials of every replaced renderer are kept in mMaterials so
 * they can be put back.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {

    public class PrimalVisionManager : TransientSingleton<PrimalVisionManager> {
        /// <summary>
        /// Alpha given to every tree color, and to minable colors that have no deposit texture.
        /// </summary>
        private const byte ColorAlpha = 150;
        /// <summary>
        /// Passed to each replacement material or property block as the shader's cull distance.
        /// </summary>
        private const float CullDistance = 200f;
        /// <summary>
        /// Transition units per second: at 2, a full fade takes 0.5 s, for example five updates of
        /// 0.1 s each.
        /// </summary>
        private const float TransitionSpeed = 2f;

        /// <summary>
        /// Parent for the bank outline objects created in onTransitionDone; destroying it in
        /// disable removes all of them.
        /// </summary>
        private GameObject mExtraObject = null;
        private Material mPostEffectMaterial;
        private Material mEntititesMaterial;
        private Material mTreesMaterial;
        private Material mWorkAreasMaterial;
        /// <summary>
        /// Fade progress, from 0 (off) to 1 (fully on); toggle acts only when this value sits
        /// exactly at one end.
        /// </summary>
        private float mTransition = 0f;
        /// <summary>
        /// Pairs each swapped renderer with the sharedMaterials array it had before the swap;
        /// restoreMaterials puts these back and clears the list.
        /// </summary>
        private List<KeyValuePair<Renderer, Material[]>> mMaterials = new List<KeyValuePair<Renderer, Material[]>>();
        /// <summary>
        /// Per-renderer tree material copies made by swapTreeMaterial; they are owned here and
        /// destroyed on restore.
        /// </summary>
        private List<Material> mTreeMaterials = new List<Material>();
        private bool mEnabled = false;

        public PrimalVisionManager() {
            // The global materials are instantiated so that setting Transition and other values
            // changes only these copies and not the shared assets; destroy releases them.
            mPostEffectMaterial = Object.Instantiate<Material>(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionPostEffect));
            mEntititesMaterial = Object.Instantiate<Material>(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionEntities));
            mTreesMaterial = Object.Instantiate<Material>(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionTrees));
            mWorkAreasMaterial = Object.Instantiate<Material>(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionWorkAreas));
            // Starts with the global mode flag off, so shaders render normally until a fade-in
            // completes.
            Shader.SetGlobalFloat(ShaderId.PrimalVisionMode, 0f);
        }

        public override void destroy() {
            // Disabling first puts back every swapped material and unpauses, before the
            // replacement materials those renderers point at are destroyed below.
            if(mEnabled) {
                disable();
            }
            base.destroy();
            Object.Destroy(mTreesMaterial);
            Object.Destroy(mWorkAreasMaterial);
            Object.Destroy(mPostEffectMaterial);
            Object.Destroy(mEntititesMaterial);
        }

        /// <summary>
        /// Only the on/off flag is written; transition progress and swapped materials are not part
        /// of the saved data.
        /// </summary>
        public void serialize(Serializer serializer,SerializerState serializerState) {
            serializer.serialize(mEnabled,serializerState);
        }

        public void deserialize(Deserializer deserializer,DeserializerState deserializerState) {
            deserializer.deserialize(mEnabled,deserializerState);
        }

        public void toggle() {
            GameGuiManager.CurrentInstance.requestRefresh();
            // Toggling during a fade is ignored, so enable and disable cannot interleave with a
            // half-finished transition; the GUI refresh above still happens.
            if((mTransition == 0f) || (mTransition == 1f)) {
                if(mEnabled) {
                    disable();
                    mEnabled = false;
                } else {
                    enable();
                    mEnabled = true;
                }
            }
        }

        public bool isEnabled() {
            return mEnabled;
        }

        /// <summary>
        /// Example: enabled with mTransition 0.9 and timeStep 0.1 gives Clamp01(1.1) = 1, which
        /// triggers the material swap exactly once; the clamp is what lets the exact comparisons
        /// with 1 and 0 below match.
        /// </summary>
        public void update(float timeStep) {
            if(mEnabled) {
                if(mTransition < 1f) {
                    setTransition(Mathf.Clamp01(mTransition + timeStep * TransitionSpeed));
                    if(mTransition == 1f) {
                        onTransitionDone();
                    }
                }
            } else {
                if(mTransition > 0f) {
                    setTransition(Mathf.Clamp01(mTransition - timeStep * TransitionSpeed));
                    if(mTransition == 0f) {
                        // Materials were already restored by disable, so only the now fully faded
                        // post effect is left to turn off.
                        PostEffectBehaviour.disable();
                    }
                }
            }
        }

        /// <summary>
        /// Runs once the fade-in completes: it raises the global shader mode, sets the camera's
        /// layer distances, swaps materials and adds green bank outlines that are then recolored
        /// with the resource color.
        /// </summary>
        private void onTransitionDone() {
            mExtraObject = new GameObject();
            mExtraObject.name = "Primal Vision";
            Shader.SetGlobalFloat(ShaderId.PrimalVisionMode,1f);
            GameCamera.CurrentInstance.setPrimalVisionLayerDistances();
            // The selection is cleared and stored before renderers change and restored afterwards,
            // as restoreMaterials also does.
            Selection.CurrentInstance.clearAndStore();
            swapAllMaterials();
            BankManager bankManager = BankManager.CurrentInstance;
            int bankCount = bankManager.getBankCount();
            for(int bankIndex = 0;bankIndex < bankCount;++bankIndex) {
                GameObject selectionObject = bankManager.getBank(bankIndex).createSelectionObject(Constants.ColorGreen,"Primal Vision Bank");
                selectionObject.layer = GameConstants.AnimalsLayerIndex;
                // Parenting every outline under mExtraObject lets disable remove all of them with
                // one Destroy.
                selectionObject.transform.SetParent(mExtraObject.transform,false);
                // Swapping after parenting means the outline's renderers are also recorded in
                // mMaterials.
                swapMaterial(selectionObject,GuiSettings.Instance.ResourceColor,null);
            }
            Selection.CurrentInstance.restore();
        }

        public void setTransition(float transition) {
            mTransition = transition;
            mPostEffectMaterial.SetFloat(ShaderId.Transition,mTransition);
        }

        private void enable() {
            MusicPlayer.Instance.pause();
            SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.PrimalVisionEnable,AudioFlags.None,1f);
            // The game clock is fake-paused only where the game mode allows pausing; disable makes
            // the same check before unpausing.
            if(GameModeManager.CurrentInstance.getCurrentGameMode().isPauseAllowed()) {
                TimeManager.CurrentInstance.fakePause();
            }
            PostEffectBehaviour.enable(mPostEffectMaterial);
            // Starts the fade from zero; materials are swapped later, when update brings the value
            // to 1.
            setTransition(0f);
            AudioSetup.Instance.PrimalVisionSnapshot.TransitionTo(0.5f);
        }

        private void disable() {
            // Clears the global mode and restores materials immediately, so the world looks normal
            // again while update is still fading the post effect out.
            Shader.SetGlobalFloat(ShaderId.PrimalVisionMode,0f);
            MusicPlayer.Instance.unpause();
            SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.PrimalVisionDisable,AudioFlags.None,1f);
            restoreMaterials();  
            if(GameModeManager.CurrentInstance.getCurrentGameMode().isPauseAllowed()) {
                TimeManager.CurrentInstance.unpause();
            }
            AudioSetup.Instance.DefaultSnapshot.TransitionTo(0.5f);
            Object.Destroy(mExtraObject);
            GameCamera.CurrentInstance.setDefaultLayerDistances();
        }

        private void swapAllMaterials() {
            mMaterials.Clear();
            mTreeMaterials.Clear();

            // Animals get danger-level colors; mines, resources and player transports get the
            // resource color; residents get the resident color; raiders get the very-high danger
            // color.
            swapMaterials(EntityManager.CurrentInstance.getTypeEntities<Animal>());

            List<Entity> mines = EntityManager.CurrentInstance.getTypeEntities<Structure>();
            if(mines != null) {
                for(int mineIndex = 0;mineIndex < mines.Count;++mineIndex) {
                    PhysicalEntity mine = (PhysicalEntity)mines[mineIndex];
                    // Of all structures, only those flagged as mines are recolored.
                    if(mine.hasAnyFlag(EntityFlags.Mine)) {
                        swapMaterial(mine.getGameObject(),GuiSettings.Instance.ResourceColor,null);
                    }
                }
            }

            swapMaterials(EntityManager.CurrentInstance.getTypeEntities<Resource>(),GuiSettings.Instance.ResourceColor);
            swapMaterials(EntityManager.CurrentInstance.getTeamEntities(Team.Player).getTypeEntities<Transport>(),GuiSettings.Instance.ResourceColor);
            swapMaterials(EntityManager.CurrentInstance.getTypeEntities<Resident>(),GuiSettings.Instance.ResidentColor);
            swapMaterials(EntityManager.CurrentInstance.getTypeEntities<Raider>(),getDangerColor(DangerLevel.VeryHigh));

            TerrainManager terrainManager = TerrainManager.CurrentInstance;
            int minableCount = terrainManager.getMinableCount();
            for(int minableIndex = 0;minableIndex < minableCount;++minableIndex) {
                Minable minable = terrainManager.getMinable(minableIndex);
                if(minable != null) {
                    // Stone minables are skipped and keep their normal look.
                    if(minable.getResourceType() != TransientSingleton<EntityTypeConstants>.CurrentInstance.getStoneType()) {
                        ResourceType mineable = minable.getResourceType();
                        int depositIndex = minable.getDepositPrototypeIndex();
                        Texture2D replacementTexture = null;
                        Color32 mineableColor = Constants.ColorWhite;
                        // A minable with a deposit prototype uses that prototype's texture under
                        // plain white; if there is no prototype or no texture, a white texture
                        // tinted with the resource's color at alpha 150 is used instead.
                        if(depositIndex >= 0) {
                            replacementTexture = terrainManager.getDepositPrototype(depositIndex).PrimalVisionTexture;
                        }
                        if(replacementTexture == null) {
                            replacementTexture = Texture2D.whiteTexture;
                            mineableColor = mineable.getPrimalVisionColor();
                            mineableColor.a = ColorAlpha;
                        }
                        swapMaterial(minable.getGameObject(),mineableColor,replacementTexture);
                    }
                }
            }

            TaskManager taskManager = TaskManager.CurrentInstance;
            int workAreaCount = taskManager.getWorkAreaCount();
            for(int areaIndex = 0;areaIndex < workAreaCount;++areaIndex) {
                WorkArea area = taskManager.getWorkArea(areaIndex);
                swapWorkAreaMaterial(area.getGameObject(),GuiSettings.Instance.WorkAreaColor,GuiSettings.Instance.WorkAreaSecondaryColor);
            }

            int treePrototypeCount = terrainManager.getTreePrototypeCount();
            for(int prototypeIndex = 0;prototypeIndex < treePrototypeCount;++prototypeIndex) {
                TreePrototypeParameters prototypeParameters = terrainManager.getTreePrototype(prototypeIndex);
                GameObject modelObject = terrainManager.getTreeModel(prototypeIndex).getModel();
                // Swaps the tree model when primary production is Collection, when secondary
                // production is Collection and the first produced resource is food, or when
                // primary production is Harvesting; other prototypes stay unchanged.
                if(prototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Collection) {
                    swapTreeMaterial(modelObject,GuiSettings.Instance.TreeColor);
                } else if(prototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection) {
                    EntityAmounts producedAmounts = new EntityAmounts(prototypeParameters.SecondaryGameplayParameters.ProducedResources);
                    if(producedAmounts.getEntry(0).getResourceType().hasAnyFlag(EntityFlags.Food)) {
                        swapTreeMaterial(modelObject,GuiSettings.Instance.TreeColor);
                    }
                } else if(prototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting) {
                    swapTreeMaterial(modelObject,GuiSettings.Instance.TreeColor);
                }
            }
        }

        /// <summary>
        /// Used for animals: skips domestic and non-land entities and colors each remaining one by
        /// its own danger level.
        /// </summary>
        private void swapMaterials(List<Entity> entities) {
            if(entities != null) {
                int entityCount = entities.Count;
                for(int entityIndex = 0;entityIndex < entityCount;++entityIndex) {
                    PhysicalEntity entity = (PhysicalEntity)entities[entityIndex];
                    if(!entity.hasAnyFlag(EntityFlags.Domestic) && (entity.getEnvironmentType() == EnvironmentType.Land)) {
                        swapMaterial(entity.getGameObject(),getDangerColor(entity.getDangerLevel()),null);
                    }
                }
            }
        }

        /// <summary>
        /// Same filter as the danger-colored overload, but with one fixed color for every entity
        /// that passes it.
        /// </summary>
        private void swapMaterials(List<Entity> entities,Color color) {
            if(entities != null) {
                int entityCount = entities.Count;
                for(int entityIndex = 0;entityIndex < entityCount;++entityIndex) {
                    PhysicalEntity entity = (PhysicalEntity)entities[entityIndex];
                    if(!entity.hasAnyFlag(EntityFlags.Domestic) && (entity.getEnvironmentType() == EnvironmentType.Land)) {
                        swapMaterial(entity.getGameObject(),color,null);
                    }
                }
            }
        }

        /// <summary>
        /// Records each renderer's original sharedMaterials, assigns the shared entities material,
        /// and applies color, cull distance and albedo through a MaterialPropertyBlock, so
        /// per-object values can differ without a material per renderer.
        /// </summary>
        private void swapMaterial(GameObject obj,Color32 color,Texture2D replacementTexture) {
            if(obj != null) {
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
                int rendererCount = renderers.Length;
                for(int rendererIndex = 0;rendererIndex < rendererCount;++rendererIndex) {
                    Renderer renderer = renderers[rendererIndex];
                    // Renderers on the billboard marker layer are left untouched and are not
                    // recorded.
                    if(renderer.gameObject.layer != GameConstants.BillboardMarkersLayerIndex) {
                        mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer,renderer.sharedMaterials));
                        Texture normalAlbedo = null;
                        // The albedo has to be read before the assignment below replaces the
                        // material.
                        if((renderer.sharedMaterial != null) && renderer.sharedMaterial.HasProperty(ShaderId.Albedo)) {
                            normalAlbedo = renderer.sharedMaterial.mainTexture;
                        }
                        renderer.sharedMaterial = mEntititesMaterial;
                        MaterialPropertyBlock materialProperties = new MaterialPropertyBlock();
                        materialProperties.SetColor(ShaderId.Color,color);
                        materialProperties.SetFloat(ShaderId.CullDistance,CullDistance);
                        if(renderer.sharedMaterial.HasProperty(ShaderId.Albedo)) {
                            // With no replacement texture, the renderer's own albedo read before the
                            // swap is used.
                            Texture albedo = (replacementTexture != null) ? replacementTexture : normalAlbedo;
                            if(albedo != null) {
                                materialProperties.SetTexture(ShaderId.Albedo,albedo);
                            }
                        }
                        // Each renderer gets a new property block; restoreMaterials removes it by
                        // setting null.
                        renderer.SetPropertyBlock(materialProperties);
                    }
                }
            }
        }

        /// <summary>
        /// Like swapMaterial, but with a primary and a secondary color and no layer filter.
        /// </summary>
        private void swapWorkAreaMaterial(GameObject obj,Color32 primaryColor,Color32 secondaryColor) {
            if(obj != null) {
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
                for(int rendererIndex = 0;rendererIndex < renderers.Length;++rendererIndex) {
                    Renderer renderer = renderers[rendererIndex];
                    Texture normalAlbedo = null;
                    if(renderer.sharedMaterial.HasProperty(ShaderId.Albedo)) {
                        normalAlbedo = renderer.sharedMaterial.mainTexture;
                    }
                    mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer,renderer.sharedMaterials));
                    // The first renderer found under the object gets the entities material, and
                    // every later one gets the work-areas material.
                    if(rendererIndex == 0) {
                        renderer.sharedMaterial = mEntititesMaterial;
                    } else {
                        renderer.sharedMaterial = mWorkAreasMaterial;
                    }
                    MaterialPropertyBlock materialProperties = new MaterialPropertyBlock();
                    materialProperties.SetColor(ShaderId.Color,primaryColor);
                    materialProperties.SetColor(ShaderId.SecondaryColor,secondaryColor);
                    materialProperties.SetFloat(ShaderId.CullDistance,CullDistance);
                    if(normalAlbedo != null) {
                        materialProperties.SetTexture(ShaderId.Albedo,normalAlbedo);
                    }
                    renderer.SetPropertyBlock(materialProperties);
                }
            }
        }

        private void swapTreeMaterial(GameObject obj,Color32 color) {
            if(obj != null) {
                // Color32 is a struct, so forcing the alpha to 150 affects only this call's copy.
                color.a = ColorAlpha;
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
                int rendererCount = renderers.Length;
                for(int rendererIndex = 0;rendererIndex < rendererCount;++rendererIndex) {
                    Renderer renderer = renderers[rendererIndex];
                    int materialCount = renderer.sharedMaterials.Length;
                    // The original array is recorded before it is replaced by the per-material
                    // copies.
                    mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer,renderer.sharedMaterials));
                    Material[] TransparentMaterials = new Material[materialCount];
                    for(int materialIndex = 0;materialIndex < materialCount;++materialIndex) {
                        // Each copy keeps the original material's main texture but takes the tree
                        // shader, the alpha-adjusted color and the cull distance.
                        Material material = Object.Instantiate<Material>(mTreesMaterial);
                        material.color = color;
                        material.mainTexture = renderer.sharedMaterials[materialIndex].mainTexture;
                        material.SetFloat(ShaderId.CullDistance,CullDistance);
                        TransparentMaterials[materialIndex] = material;
                        mTreeMaterials.Add(material);
                    }
                    renderer.sharedMaterials = TransparentMaterials;
                }
            }
        }

        private void restoreMaterials() {
            Selection.CurrentInstance.clearAndStore();
            int rendererCount = mMaterials.Count;
            for(int rendererIndex = 0;rendererIndex < rendererCount;++rendererIndex) {
                Renderer renderer = mMaterials[rendererIndex].Key;
                // Renderers destroyed while the mode was on compare equal to null in Unity and are
                // skipped.
                if(renderer != null) {
                    renderer.sharedMaterials = mMaterials[rendererIndex].Value;
                    // Clearing the property block removes the color, cull-distance and albedo
                    // overrides.
                    renderer.SetPropertyBlock(null);
                }
            }
            // The tree material copies are destroyed here because, once the originals are back, no
            // renderer refers to them.
            for(int i = 0;i < mTreeMaterials.Count;++i) {
                Object.Destroy(mTreeMaterials[i]);
            }
            mMaterials.Clear();
            mTreeMaterials.Clear();
            Selection.CurrentInstance.restore();
        }

        private Color getDangerColor(DangerLevel dangerLevel) {
            // Indexes EntityDangerColors by the integer value of the danger level, so the array
            // needs an entry for each level used.
            return GuiSettings.Instance.EntityDangerColors[(int)dangerLevel];
        }
    }
}
