using MeldeMex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace DawnOfMan
{
    /// <summary>
    /// Builds every tree model under a "Tree Models" object and owns the cloned materials,
    /// billboards and meshes. It also switches shaders and properties when the season changes.
    /// </summary>
    public class TreeModelHelper
    {
        private static readonly int ShaderIdBumpMap = Shader.PropertyToID("_BumpMap");
        private static readonly int ShaderIdBumpMapTransition = Shader.PropertyToID("_BumpMapTransition");
        private static readonly int ShaderIdMainTextureTransition = Shader.PropertyToID("_MainTexTransition");
        private static readonly int ShaderIdTransition = Shader.PropertyToID("_Transition");
        private static readonly int ShaderIdDetailTex = Shader.PropertyToID("_DetailTex");
        private static readonly int ShaderIdDetailTexTransition = Shader.PropertyToID("_DetailTexTransition");
        private static readonly int ShaderIdAmbientOcclussionFactor = Shader.PropertyToID("_AmbientOcclussionFactor");

        private Shader mTreeShader;
        private Shader mTreeTransitionShader;
        private Shader mTreeBillboardShader;
        private Shader mTreeBillboardTransitionShader;

        private TreeParameters mTreeParameters;
        private TreeModel[] mTreeModels;

        /// <summary>
        /// These lists own the per-instance assets created while building models. destroy()
        /// releases them.
        /// </summary>
        private ObjectList<Material> mExtraMaterials = new ObjectList<Material>();
        private ObjectList<BillboardAsset> mExtraBillboards = new ObjectList<BillboardAsset>();
        /// <summary>
        /// Each renderer is keyed once; Dictionary.Add throws if the same renderer is saved twice.
        /// </summary>
        private ObjectList<Mesh> mExtraMeshes = new ObjectList<Mesh>();

        // Cache the original mesh info of each model, avoid keeping reference to meshes since that would make it harder
        // to use a custom tree renderer in the future
        private Dictionary<Renderer, MeshData> mMeshData = new Dictionary<Renderer, MeshData>();

        /// <summary>
        /// Base models are added first, so model i matches TreePrototypes[i]. Harvested copies come
        /// next, then diseased copies, all at indices of at least the prototype count. mTreeModels
        /// is assigned only at the end, so the other methods need init to have run.
        /// </summary>
        public void init(GameObject terrainObject, TreeParameters treeParameters)
        {
            mTreeParameters = treeParameters;

            mTreeShader = Shader.Find("DawnOfMan/Tree");
            mTreeTransitionShader = Shader.Find("DawnOfMan/TreeTransition");

            mTreeBillboardShader = Shader.Find("DawnOfMan/TreeBillboard");
            mTreeBillboardTransitionShader = Shader.Find("DawnOfMan/TreeTransitionBillboard");


            int totalVariations = mTreeParameters.TreePrototypes.Length;

            GameObject treesObject = new GameObject();
            treesObject.name = "Tree Models";

            treesObject.transform.parent = terrainObject.transform;

            List<TreeModel> treeModels = new List<TreeModel>();

            // Create a list of tree models, each instance in the map is going to point to be one of them
            for (int i = 0; i < mTreeParameters.TreePrototypes.Length; i++)
            {
                GameObject prefabTreeModel = mTreeParameters.TreePrototypes[i].Prefab;

                if (prefabTreeModel == null)
                {
                    throw new System.Exception("Prefab for tree " + i + " is null");
                }

                GameObject instanceTreeModel = instantiateTreeModel(prefabTreeModel, treesObject);

                instanceTreeModel.name = mTreeParameters.TreePrototypes[i].Name;

                treeModels.Add(new TreeModel(instanceTreeModel, i));
            }


            // Additional Harvested Models, which are duplicates of some of the other tree models with different materials
            for (int i = 0; i < mTreeParameters.TreePrototypes.Length; i++)
            {
                TreePrototypeParameters treePrototype = mTreeParameters.TreePrototypes[i];

                // A harvested copy is made only for collection trees with at least one harvested
                // variation, and such trees may not have a young prefab.
                if (treePrototype.GameplayParameters.ProductionMode == ProductionMode.Collection || treePrototype.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection)
                {
                    if (anyHarvestedVariation(treePrototype))
                    {
                        if (treePrototype.YoungPrefab != null)
                        {
                            throw new System.Exception("Production trees can not have young model: " + treePrototype.Name);
                        }

                        GameObject harvestedTreeModel = mTreeParameters.TreePrototypes[i].Prefab;

                        GameObject instanceTreeModel = instantiateTreeModel(harvestedTreeModel, treesObject);
                        instanceTreeModel.name = mTreeParameters.TreePrototypes[i].Name + " (Harvested)";

                        // Set before Add, so treeModels.Count is the index the copy is about to
                        // get. With 5 prototypes, the first harvested copy is model 5.
                        treeModels[i].setHarvestedIndex(treeModels.Count);
                        treeModels.Add(new TreeModel(instanceTreeModel, i, TreeModelType.Harvested, treeModels.Count));
                    }
                }

            }

            // Additional Diseased Models, which are duplicates of some tree models with different materials (more profound changes may be done in the future such as mesh)
            for (int i = 0; i < mTreeParameters.TreePrototypes.Length; i++)
            {
                // Diseased copies are made only for cultivable harvesting trees. They come after
                // all harvested copies.
                TreePrototypeParameters treePrototype = mTreeParameters.TreePrototypes[i];

                if (treePrototype.GameplayParameters.ProductionMode == ProductionMode.Harvesting && treePrototype.CultivationParameters.CanBeCultivated)
                {
                    GameObject diseasedTreeModel = mTreeParameters.TreePrototypes[i].Prefab;

                    GameObject instanceTreeModel = instantiateTreeModel(diseasedTreeModel, treesObject);
                    instanceTreeModel.name = mTreeParameters.TreePrototypes[i].Name + " (Diaseased)";

                    treeModels[i].setDiseasedIndex(treeModels.Count);
                    treeModels.Add(new TreeModel(instanceTreeModel, i, TreeModelType.Diseased));
                }
            }

            // Link all the variations
            for (int i = 0; i < mTreeParameters.TreePrototypes.Length; i++)
            {
                TreePrototypeParameters treePrototype = mTreeParameters.TreePrototypes[i];

                // Only base models get a young index; harvested and diseased copies keep -1.
                if (treePrototype.YoungPrefab != null)
                {
                    treeModels[i].setYoungIndex(findYoungModelIndex(treePrototype));
                }
            }

            mTreeModels = treeModels.ToArray();
        }

        private int findYoungModelIndex(TreePrototypeParameters treePrototype)
        {
            if (treePrototype.YoungPrefab != null)
            {
                for (int i = 0; i < mTreeParameters.TreePrototypes.Length; i++)
                {
                    // Matches by prefab name, so the first prototype with that name wins, and -1
                    // means none matched. Null prefabs were already rejected in the first loop of
                    // init.
                    if (treePrototype.YoungPrefab.name == mTreeParameters.TreePrototypes[i].Prefab.name)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private bool anyHarvestedVariation(TreePrototypeParameters treePrototype)
        {
            for (int i = 0; i < treePrototype.Variations.Length; i++)
            {
                if (treePrototype.Variations[i].Harvested)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each call gives a separate instance with its own materials and meshes, so seasonal
        /// changes on a copy leave the prefab and other copies untouched.
        /// </summary>
        private GameObject instantiateTreeModel(GameObject prefab, GameObject treesObject)
        {
            // NOTE: currently this is necessary as it resets changes made to material attributes. Rework the shader to avoid any changes to attributes.
            GameObject newTreeModel = GameObject.Instantiate(prefab);

            // No need for colliders in production trees, for Harvesting ones the game objects they're added in code
            Util.deleteAllComponents<Collider>(newTreeModel);

            // No need for rigidbodies either, these prefabs were imported with fbx, there is a rigidbody in the FBX Exporter
            // via the Built-In Animate Physics Plug-in, it would be unusable anyway since it requires an animator.
            Util.deleteAllComponents<Rigidbody>(newTreeModel);

            // Optimization
            newTreeModel.SetActive(false);

            newTreeModel.transform.parent = treesObject.transform;

            // Clone data that can be used but Unity does not clean, such as materials and meshes

            cloneData(newTreeModel);

            // The model must contain a BillboardRenderer. The billboard asset and its material are
            // cloned so each model can carry its own billboard textures.
            BillboardRenderer billboardRenderer = newTreeModel.GetComponentInChildren<BillboardRenderer>();
            BillboardAsset billboardAsset = GameObject.Instantiate(billboardRenderer.billboard);
            mExtraBillboards.add(billboardAsset);

            if (billboardAsset.material == null)
            {
                throw new System.Exception("Prefab " + prefab.name + ", has no material in it's billboard");
            }

            Material material = GameObject.Instantiate(billboardAsset.material);
            billboardAsset.material = material;

            billboardRenderer.billboard = billboardAsset;

            mExtraBillboards.add(billboardAsset);

            mExtraMaterials.add(material);
            mExtraMaterials.add(billboardRenderer.materials);

            // Merging runs before saveMeshData, so the saved snapshot holds the merged submeshes
            // and materials that setVisibleMeshes rebuilds from.
            mergeMaterials(newTreeModel);

            saveMeshData(newTreeModel);

            return newTreeModel;
        }

        /// <summary>
        /// Reading .mesh and .materials gives this object its own copies. Recording them here lets
        /// destroy() release them.
        /// </summary>
        private void cloneData(GameObject gameObject)
        {
            Renderer[] childRenders = gameObject.GetComponentsInChildren<Renderer>();

            foreach (Renderer childRender in childRenders)
            {
                MeshFilter childMeshFilter = childRender.gameObject.GetComponent<MeshFilter>();

                if (childMeshFilter != null)
                {
                    mExtraMeshes.add(childMeshFilter.mesh);
                }

                // Save materials to be destroyed manually, they can't be destroyed with a DestroyImmediate due to missing context
                mExtraMaterials.add(childRender.materials);
            }
        }

        // We need this to reset the original model without having to keep references of the original model
        private void saveMeshData(GameObject gameObject)
        {
            MeshRenderer[] childRenders = gameObject.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer childRender in childRenders)
            {
                // Skip childs without a mesh, for example the 'Branches'
                if (childRender.GetComponent<MeshFilter>() != null)
                {
                    // MeshData keeps a separate mesh copy, so later edits to the drawn mesh never
                    // touch the saved one.
                    mMeshData.Add(childRender, new MeshData(childRender));   
                }
            }
        }


        // Here we're optimizing the trees by merging materials that are equivalent into a single material using sub meshes. For example
        // trees have two materials: Leaves & Branches they may have the same properties so we can remove a call in the GPU from the tree to the branch
        // by merging the materials and creating a sub mesh.
        private void mergeMaterials(GameObject gameObject)
        {
            MeshRenderer[] childRenders = gameObject.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer childRender in childRenders)
            {
                // For keeping track of the triangles that use each sub mesh.
                List<SubMesh> subMeshes = new List<SubMesh>();

                // To create the actual mergedMaterials mesh.
                MeshFilter childMeshFilter = childRender.gameObject.GetComponent<MeshFilter>();
                // Every MeshRenderer reached here needs a MeshFilter. This is the instance mesh
                // made in cloneData.
                Mesh mergedMesh = childMeshFilter.mesh;

                // Start by collecting all the triangles by groups of materials being compatible
                for (int i = 0; i < childRender.materials.Length; i++)
                {
                    // Submesh i is paired with material i, so material and submesh counts are
                    // expected to match.
                    bool addMaterial = false;

                    // Material and it's sub mesh triangles
                    Material material = childRender.materials[i];
                    int[] triangles = mergedMesh.GetTriangles(i);

                    for (int j = 0; j < subMeshes.Count; j++)
                    {
                        if (areEquivalentMaterials(material, subMeshes[j].getMaterial()))
                        {
                            subMeshes[j].addTriangles(material, triangles);
                            addMaterial = true;
                        }
                    }

                    // Add new group with this material if we couldn't match it against existing groups
                    if (addMaterial == false)
                    {
                        SubMesh subMesh = new SubMesh();
                        subMesh.addTriangles(material, triangles);
                        subMeshes.Add(subMesh);
                    }
                }

                // Set the new array if it matches
                if (subMeshes.Count != mergedMesh.subMeshCount)
                {
                    // This runs only when at least two submeshes merged. Otherwise the counts are
                    // equal and the mesh and materials stay as they are.
                    mergedMesh.subMeshCount = subMeshes.Count;
                    Material[] compactedmergedMaterials = new Material[subMeshes.Count];

                    for (int i = 0; i < subMeshes.Count; i++)
                    {
                        mergedMesh.SetTriangles(subMeshes[i].buildTriangleArray(), i);
                        compactedmergedMaterials[i] = subMeshes[i].getMaterial();
                    }

                    childRender.materials = compactedmergedMaterials;
                }
            }
        }

        private bool areEquivalentMaterials(Material materialA, Material materialB)
        {
            // Fronds on either side counts as a compatible type, as do leaves with leaves and
            // branches with branches. Leaves and branches never merge. The geometry colour must
            // also be present on both with the same value, or absent on both.
            bool isLeavesMaterialA = materialA.name.Contains("Leaves");
            bool isLeavesMaterialB = materialB.name.Contains("Leaves");

            bool isBranchesMaterialA = materialA.name.Contains("Branches");
            bool isBranchesMaterialB = materialB.name.Contains("Branches");

            bool isFrondsMaterialA = materialA.name.Contains("Fronds");
            bool isFrondsMaterialB = materialB.name.Contains("Fronds");

            // Need to differentiate between fronds and leaves as the fronds were rendered incorrectly.
            // Branches were causing a blurry tree if merged with leaves
            bool compatibleMaterialTypes = (isFrondsMaterialA || isFrondsMaterialB) ||
                (isLeavesMaterialA && isLeavesMaterialB) ||
                (isBranchesMaterialA && isBranchesMaterialB);

            bool compatibleGeometryPass = true;

            if (materialA.HasProperty(TerrainShaderIds.GeometryColor) != materialB.HasProperty(TerrainShaderIds.GeometryColor))
            {
                compatibleGeometryPass = false;
            }
            else if (materialA.HasProperty(TerrainShaderIds.GeometryColor) && materialB.HasProperty(TerrainShaderIds.GeometryColor))
            {
                compatibleGeometryPass = materialA.GetColor(TerrainShaderIds.GeometryColor) == materialB.GetColor(TerrainShaderIds.GeometryColor);
            }

            bool sameAlbedoTexture = materialA.mainTexture == materialB.mainTexture;

            bool sameDetailHandling = materialA.HasProperty(ShaderIdDetailTex) == materialB.HasProperty(ShaderIdDetailTex);

            return compatibleMaterialTypes && compatibleGeometryPass && sameAlbedoTexture && sameDetailHandling;
        }

        /// <summary>
        /// Releases only the cloned assets. The tree GameObjects under the "Tree Models" object are
        /// not destroyed here.
        /// </summary>
        public void destroy()
        {
            foreach (MeshData meshData in mMeshData.Values)
            {
                meshData.destroy();
            }

            mExtraMaterials.destroy();
            mExtraBillboards.destroy();
            mExtraMeshes.destroy();
        }

        private void revertBillboardMaterial(GameObject treeModel)
        {
            setTreeShaders(0, mTreeShader, mTreeBillboardShader);
            setTreeProperties(new VisualSetup());
        }

        /// <summary>
        /// Switches to the transition shaders and sets transition 0, so the previous season shows
        /// fully at the start.
        /// </summary>
        public void setInitialTransitionProperties(VisualSetup previousSeason, VisualSetup season)
        {
            // This can happen when initializing the tint, in such case we want colliders including the tree
            // to not block visuals such a worldArt
            if (previousSeason.TreeHiddenColor != season.TreeHiddenColor)
            {
                // Visible submeshes are rebuilt against Constants.ColorBlack rather than either
                // season's hidden colour. setVariationProperties later applies the season's own
                // colour.
                setVisibleMeshes(Constants.ColorBlack);
            }

            setTreeShaders(season.TreeVariationIndex, mTreeTransitionShader, mTreeBillboardTransitionShader);

            // Update materials
            setTransitionProperties(previousSeason, season, 0.0f);
        }

        /// <summary>
        /// Shows one variation with no blending. Geometry tinted with the season's hidden colour is
        /// then dropped from the drawn meshes.
        /// </summary>
        public void setVariationProperties(VisualSetup season)
        {
            setTreeShaders(season.TreeVariationIndex, mTreeShader, mTreeBillboardShader);

            // Reset materials
            setTreeProperties(season);

            // Update materials in the mesh to be rendered
            setVisibleMeshes(season.TreeHiddenColor);
        }

        /// <summary>
        /// Always rebuilds from the saved mesh and materials, so repeated calls with different
        /// colours never compound.
        /// </summary>
        private void setVisibleMeshes(Color hiddenColor)
        {
            Profiler.BeginSample("Setting visible meshes");
            // Avoid creating garbage
            List<int> triangles = new List<int>();
            List<Material> visibleMaterials = new List<Material>();
            List<int> visibleMeshIndex = new List<int>();

            for (int i = 0; i < mTreeModels.Length; i++)
            {
                GameObject model = mTreeModels[i].getModel();

                foreach (MeshRenderer renderer in model.GetComponentsInChildren<MeshRenderer>())
                {
                    // Every MeshRenderer under a model must have been registered by saveMeshData,
                    // or this lookup throws.
                    MeshData originalMeshData = mMeshData[renderer];
                    Material[] originalMaterials = originalMeshData.getMaterials();

                    // Skip meshes that don't have hidden geometry
                    if (anyHiddenGeometry(originalMaterials))
                    {
                        // Meshes whose saved materials all have white or no geometry tint are
                        // never changed. This check compares against white, not hiddenColor.
                        Mesh originalMesh = originalMeshData.getMesh();
                        MeshFilter filter = renderer.GetComponent<MeshFilter>();
                        Mesh visibleMesh = filter.mesh;

                        visibleMaterials.Clear();
                        visibleMeshIndex.Clear();

                        int totalMaterials = originalMaterials.Length;
                        for (int materialIndex = 0; materialIndex < totalMaterials; materialIndex++)
                        {
                            Material material = originalMaterials[materialIndex];

                            // State: include material if visible or material has no geometry color
                            if (material.HasProperty(TerrainShaderIds.GeometryColor) == false || material.GetColor(TerrainShaderIds.GeometryColor) != hiddenColor)
                            {
                                visibleMaterials.Add(material);
                                visibleMeshIndex.Add(materialIndex);
                            }
                        }

                        // Apply the visible materials in the same order their visible counter part appear
                        renderer.materials = visibleMaterials.ToArray();
                        // Visible submesh k takes original submesh visibleMeshIndex[k] and
                        // material visibleMaterials[k]. With [A, B, C] and B hidden, 0 takes 0 and
                        // 1 takes 2.
                        visibleMesh.subMeshCount = visibleMeshIndex.Count;

                        for (int subMeshVisibleIndex = 0; subMeshVisibleIndex < visibleMeshIndex.Count; subMeshVisibleIndex++)
                        {
                            triangles.Clear();
                            originalMesh.GetTriangles(triangles, visibleMeshIndex[subMeshVisibleIndex]);
                            visibleMesh.SetTriangles(triangles, subMeshVisibleIndex);
                        }
                    }
                }
            }
            Profiler.EndSample();
        }

        private bool anyHiddenGeometry(Material[] materials)
        {
            int totalMetrials = materials.Length;
            for (int i = 0; i < totalMetrials; i++)
            {
                Material material = materials[i];

                // Ignore materials where geometry is visible or no geometry tint is set
                if (material.HasProperty(TerrainShaderIds.GeometryColor) && material.GetColor(TerrainShaderIds.GeometryColor) != Constants.ColorWhite)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A transition of 0 shows the previous variation and 1 shows the new one. Harvested and
        /// diseased copies read their base prototype's variations through getIndex.
        /// </summary>
        public void setTransitionProperties(VisualSetup previousSeason, VisualSetup season, float transition)
        {
            for (int i = 0; i < mTreeModels.Length; i++)
            {
                TreeModel treeModel = mTreeModels[i];

                TreePrototypeParameters prototypeParameters = mTreeParameters.TreePrototypes[treeModel.getIndex()];
                TreeVariation[] variations = prototypeParameters.Variations;

                // Skip trees without variations, they were added later to the terrain and do not have any entry in it's own variations
                if (variations == null || variations.Length == 0)
                {
                    continue;
                }

                // Variation indices wrap, e.g. season index 5 with 4 variations selects variation
                // 1.
                TreeVariation previousVariation = variations[previousSeason.TreeVariationIndex % variations.Length];
                TreeVariation variation = variations[season.TreeVariationIndex % variations.Length];

                // Get color for the tree due to transition
                Color color = Color.Lerp(previousVariation.Color, variation.Color, transition);

                // Get ambient occlusion factor for the tree due to transition
                float ambientOcclusionFactor = Mathf.Lerp(previousVariation.AmbientOcclusionFactor, variation.AmbientOcclusionFactor, transition);

                // Skip empty data trees
                if (variations != null && variations.Length >= 0)
                {
                    // Textures
                    Texture2D albedoTexture = treeModel.getAlbedoTexture(previousVariation);
                    Texture2D albedoTextureTransition = treeModel.getAlbedoTexture(variation);

                    Texture2D billboardAlbedoTexture = treeModel.getBillboardAlbedoTexture(previousVariation);
                    Texture2D billboardAlbedoTextureTransition = treeModel.getBillboardAlbedoTexture(variation);

                    // Apply the properties
                    setLeafPoperties(treeModel, color, ambientOcclusionFactor, albedoTexture, previousVariation.Normal, albedoTextureTransition, variation.Normal, transition);
                    setBillboardPoperties(treeModel, color, billboardAlbedoTexture, previousVariation.BillboardNormal, billboardAlbedoTextureTransition, variation.BillboardNormal, transition);

                    // The detail blend runs only when both variations have a detail texture.
                    // Otherwise the branch materials keep their last values.
                    if (previousVariation.Detail != null && variation.Detail != null)
                    {
                        setBranchPoperties(treeModel, ambientOcclusionFactor, previousVariation.Detail, variation.Detail, transition);
                    }
                }
            }
        }

        /// <summary>
        /// The default transition of -1 applies textures without writing _Transition.
        /// </summary>
        private void setTreeProperties(VisualSetup seasonParameters)
        {
            for (int i = 0; i < mTreeModels.Length; i++)
            {
                TreeModel treeModel = mTreeModels[i];

                TreePrototypeParameters prototypeParameters = mTreeParameters.TreePrototypes[treeModel.getIndex()];
                TreeVariation[] variations = prototypeParameters.Variations;

                // Skip trees without variations, they were added later to the terrain and do not have any entry in it's own variations
                if (variations.Length > 0)
                {
                    // Unlike setTransitionProperties, this throws on a null Variations array; only
                    // an empty one is skipped.
                    TreeVariation variation = variations[seasonParameters.TreeVariationIndex % variations.Length];

                    // Skip empty data trees
                    if (variations != null && variations.Length >= 0)
                    {
                        // Textures

                        Texture2D albedoTexture = treeModel.getAlbedoTexture(variation);

                        Texture2D billboardAlbedoTexture = treeModel.getBillboardAlbedoTexture(variation);

                        // Apply the properties
                        setLeafPoperties(treeModel, variation.Color, variation.AmbientOcclusionFactor, albedoTexture, variation.Normal);
                        setBillboardPoperties(treeModel, variation.Color, billboardAlbedoTexture, variation.BillboardNormal);

                        if (variation.Detail != null)
                        {
                            setBranchPoperties(treeModel, variation.AmbientOcclusionFactor, variation.Detail);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A transition of -1 means no blend, so _Transition is left alone.
        /// </summary>
        private void setBranchPoperties(TreeModel treeModel, float ambientOcclusionfactor, Texture2D detailTexture, Texture2D detailTextureTransition = null, float transition = -1.0f)
        {
            Material[] materials = treeModel.getBranchMaterials();
            for (int i = 0; i < materials.Length; i++)
            {
                setMaterialDetailPoperties(materials[i], ambientOcclusionfactor, detailTexture, detailTextureTransition, transition);
            }
        }

        private void setLeafPoperties(TreeModel treeModel, Color color, float ambientOcclusionFactor, Texture2D texture, Texture2D normalTexture, Texture2D textureTransition = null, Texture2D normalTextureTransition = null, float transition = -1.0f)
        {
            Material[] materials = treeModel.getLeafMaterials();
            for (int i = 0; i < materials.Length; i++)
            {
                setMaterialPoperties(materials[i], color, ambientOcclusionFactor, texture, normalTexture, textureTransition, normalTextureTransition, transition);
            }
        }

        /// <summary>
        /// Billboards pass -1 for ambient occlusion, so that property is never written to billboard
        /// materials.
        /// </summary>
        private void setBillboardPoperties(TreeModel treeModel, Color color, Texture2D texture, Texture2D normalTexture, Texture2D textureTransition = null, Texture2D normalTextureTransition = null, float transition = -1.0f)
        {
            Material[] materials = treeModel.getBillboardMaterials();
            for (int i = 0; i < materials.Length; i++)
            {
                // NOTE there is no associated ambient occlusion factor to billboards
                setMaterialPoperties(materials[i], color, -1.0f, texture, normalTexture, textureTransition, normalTextureTransition, transition);
            }
        }

        // This is immediate, the texture and the transition process already happened in the material by linking them, so there is  smooth transition between shaders
        public void setTreeShaders(int variationIndex, Shader shader, Shader billboardShader)
        {
            // A model whose selected variation has no Albedo keeps its current shaders.
            Profiler.BeginSample("Setting tree shaders");
            for (int i = 0; i < mTreeModels.Length; i++)
            {
                TreeModel treeModel = mTreeModels[i];

                TreePrototypeParameters prototypeParameters = mTreeParameters.TreePrototypes[treeModel.getIndex()];
                TreeVariation[] variations = prototypeParameters.Variations;

                // Skip trees without variations, they were added later to the terrain and do not have any entry in it's own variations
                if (variations.Length > 0)
                {
                    TreeVariation variation = variations[variationIndex % variations.Length];

                    // Skip empty data trees
                    if (variation.Albedo != null)
                    {
                        setLeafShaders(treeModel, shader);
                        setBranchShaders(treeModel, shader);
                        setBillboardShaders(treeModel, billboardShader);
                    }
                }
            }
            Profiler.EndSample();
        }

        private void setLeafShaders(TreeModel treeModel, Shader shader)
        {
            foreach (Material material in treeModel.getLeafMaterials())
            {
                material.shader = shader;
            }
        }

        private void setBranchShaders(TreeModel treeModel, Shader shader)
        {
            foreach (Material material in treeModel.getBranchMaterials())
            {
                material.shader = shader;
            }
        }

        private void setBillboardShaders(TreeModel treeModel, Shader shader)
        {
            foreach (Material material in treeModel.getBillboardMaterials())
            {
                material.shader = shader;
            }
        }

        /// <summary>
        /// One terrain prototype per model, including harvested and diseased copies, in model
        /// order. Terrain prototype indices therefore equal model indices.
        /// </summary>
        public TreePrototype[] createTreePrototypes()
        {
            int totalVariations = mTreeModels.Length;
            TreePrototype[] prototypes = new TreePrototype[totalVariations];

            for (int i = 0; i < totalVariations; i++)
            {
                prototypes[i] = new TreePrototype();
                prototypes[i].prefab = mTreeModels[i].getModel();
            }

            return prototypes;
        }

        /// <summary>
        /// Textures are written only when transition is exactly 0 or -1, so mid-blend calls keep
        /// the textures bound at the start. For example, transition 0.5 updates only _Transition,
        /// ambient occlusion and colour. Null textures leave the current ones in place.
        /// </summary>
        private void setMaterialPoperties(Material material, Color color, float ambientOcclusionFactor, Texture2D texture, Texture2D normalTexture,
            Texture2D textureTransition, Texture2D normalTextureTransition, float transition)
        {
            // NOTE: interpolation can never happen for same tree index variation, not even if transition is passed:
            // -> jump between variations happens during day change / screen enabled for benefit of any blending

            if (transition == 0.0f || transition == -1.0f)
            {
                if (texture != null)
                {
                    material.mainTexture = texture;
                }

                if (normalTexture != null)
                {
                    material.SetTexture(ShaderIdBumpMap, normalTexture);
                }

                if (textureTransition != null)
                {
                    material.SetTexture(ShaderIdMainTextureTransition, textureTransition);
                }

                if (normalTextureTransition != null)
                {
                    material.SetTexture(ShaderIdBumpMapTransition, normalTextureTransition);
                }
            }

            if (transition != -1.0f)
            {
                material.SetFloat(ShaderIdTransition, transition);
            }

            if (ambientOcclusionFactor != -1.0f)
            {
                material.SetFloat(ShaderIdAmbientOcclussionFactor, ambientOcclusionFactor);
            }

            // Colour is written on every call, whatever the transition.
            material.color = color;
        }

        /// <summary>
        /// Unlike setMaterialPoperties, textures are written at any transition value, and ambient
        /// occlusion is always written.
        /// </summary>
        private void setMaterialDetailPoperties(Material material, float ambientOcclusionfactor, Texture2D texture,
            Texture2D textureTransition, float transition)
        {
            if (texture != null && material.HasProperty(ShaderIdDetailTex))
            {
                material.SetTexture(ShaderIdDetailTex, texture);
            }

            if (textureTransition != null && material.HasProperty(ShaderIdDetailTexTransition))
            {
                material.SetTexture(ShaderIdDetailTexTransition, textureTransition);
            }


            if (transition != -1.0f)
            {
                material.SetFloat(ShaderIdTransition, transition);
            }

            material.SetFloat(ShaderIdAmbientOcclussionFactor, ambientOcclusionfactor);

            // Copies the current main texture into the transition slot, so branches blend their
            // main texture with itself.
            material.SetTexture(ShaderIdMainTextureTransition, material.mainTexture);
        }

        /// <summary>
        /// The index is a model index, so it can also select harvested and diseased copies.
        /// </summary>
        public TreeModel getTreeModel(int index)
        {
            return mTreeModels[index];
        }
    }
}
