/*
 * Generates the scenery props, backdrops and resource deposits around a terrain, and keeps the
 * minables created along the way. init must run first: it creates the lists and a holder for
 * hidden template models. addModel clones each prefab set's variation 0 into that holder and gives
 * the clone its own material, so the variation and transition methods can retexture every template
 * by walking mVariations and mModels with the same index. createProps scatters props on a jittered
 * grid and marks their footprints in a PropCollisionHelper, which createDeposits later reads, so
 * createProps has to run before createDeposits. initNavigation then switches off navigation nodes
 * under every recorded prop, and minables are addressed by their position in mMinables.
 */
using UnityEngine;
using MeldeMex;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DawnOfMan
{
    //*****************************************************************************************
    //
    //*****************************************************************************************

    public class PropModelHelper
    {
        //*****************************************************************************************
        //
        //*****************************************************************************************

        List<PropData> mProps;
        /// <summary>
        /// Every minable from props and deposits, in creation order. Each Minable is given its list
        /// position as its index, and minableCast, findMinables, getMinable and applyMinables rely
        /// on that, so entries are only ever appended here.
        /// </summary>
        List<Minable> mMinables;

        /// <summary>
        /// Inactive template clones made by addModel. Entry a is paired with mVariations[a], and
        /// the per-variation methods walk both lists with one shared index.
        /// </summary>
        List<GameObject> mModels;
        /// <summary>
        /// Source variation sets, one per addModel call. The texture methods read variation N of
        /// entry a to retexture template mModels[a].
        /// </summary>
        List<ModelVariations> mVariations;
        /// <summary>
        /// Material copies made by addModel, one per template; destroy releases them.
        /// </summary>
        ObjectList<Material> mExtraMaterials = new ObjectList<Material>();

        /// <summary>
        /// Looked up by name in init. setVariationProperties switches templates to the regular
        /// shader and setInitialTransitionProperties switches them to the transition shader.
        /// </summary>
        Shader mRegularShader;
        Shader mTransitionShader;

        /// <summary>
        /// Created in createProps from the terrain's x size. It records prop footprints, which
        /// minable props and deposits test before placing.
        /// </summary>
        PropCollisionHelper mCollisionHelper;

        /// <summary>
        /// Parent object for the inactive template models, placed under the object passed to init.
        /// </summary>
        GameObject mModelsObject;

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public PropModelHelper()
        {
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void init(GameObject parentObject)
        {
            // init replaces every list, so calling it again drops the models, variations, minables
            // and props this helper tracked before.
            mModels = new List<GameObject>();
            mVariations = new List<ModelVariations>();
            mMinables = new List<Minable>();
            mProps = new List<PropData>();

            // Shader.Find returns null for an unknown name. setInitialTransitionProperties checks
            // the transition shader before using it.
            mRegularShader = Shader.Find("DawnOfMan/SimpleMetallic");
            mTransitionShader = Shader.Find("DawnOfMan/SimpleMetallicTransition");


            mModelsObject = new GameObject();
            mModelsObject.name = "Prop Models";
            // Templates live under the caller's object, outside the terrain hierarchy that the
            // prop, backdrop and deposit holders use.
            mModelsObject.transform.parent = parentObject.transform;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void destroy()
        {
            // NOTE: we could keep a list of models, but it's not that important right now...
            mExtraMaterials.destroy();
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void initNavigation()
        {
            // Works over the props recorded by createProp, so it only has an effect after
            // createProps. It also needs a current EntityManager, because setPropNodesActive
            // fetches the navigation graph from it.
            addPropCollisions(mProps);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public GameObject addModel(ModelVariations variations, string name)
        {
            // mVariations and mModels each grow by one entry per call, which keeps index a in one
            // list matched with index a in the other.
            mVariations.Add(variations);

            // Variation 0 is the base look. The template is always cloned from it, and the texture
            // methods retint it to other variations later.
            var baseModel = variations.Variations[0];
            if (baseModel == null)
            {
                throw new Exception("Variation 0 object " + name + " is not set");
            }

            // The clone stays inactive under the holder and acts as the template that createProp,
            // createBackdrops and createDeposits instantiate. Each placed copy is activated
            // individually.
            var model = GameObject.Instantiate(baseModel);
            model.transform.parent = mModelsObject.transform;
            model.SetActive(false);
            mModels.Add(model);

            // Create a custom material for their model
            var renderable = model.GetComponent<Renderer>();
            // GetComponent only looks at the root, so the base model needs its Renderer there. The
            // texture methods, by contrast, search children.
            if (renderable.sharedMaterial == null)
            {
                throw new Exception("Model " + model.name + ", has no material");
            }

            // The copied material is assigned as the shared material, so every instance cloned
            // from this template shares this one copy. Retexturing it later changes all of them
            // without touching the source asset or the other templates.
            var material = GameObject.Instantiate(renderable.sharedMaterial); // Copy the base material
            renderable.sharedMaterial = material;

            // And store it
            mExtraMaterials.add(material);

            return model;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setVariationProperties(int variationIndex)
        {
            // Retextures every template to the given variation: the albedo, normal and data
            // textures of that variation's renderer are copied onto the template's own material.
            // variationIndex has to exist in every registered set.
            var count = mVariations.Count;
            for (int a = 0; a < count; a++)
            {
                var variations = mVariations[a];
                var materialSrc = variations.Variations[variationIndex].GetComponentInChildren<Renderer>().sharedMaterial;
                var materialDest = mModels[a].GetComponentInChildren<Renderer>().sharedMaterial;

                // Setting the regular shader first discards any transition setup left by
                // setInitialTransitionProperties.
                materialDest.shader = mRegularShader;
                materialDest.mainTexture = materialSrc.mainTexture;
                materialDest.SetTexture(ShaderId.Normal, materialSrc.GetTexture(ShaderId.Normal));
                materialDest.SetTexture(ShaderId.Data, materialSrc.GetTexture(ShaderId.Data));
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setInitialTransitionProperties(int variationIndex, int transitionVariationIndex)
        {
            // Fails before any material is touched if the transition shader could not be found in
            // init.
            if (mTransitionShader == null)
            {
                throw new Exception("Could not find shader: " + mTransitionShader);
            }

            // When both indices are equal nothing happens, and the materials keep whatever shader
            // and textures they already had.
            if (variationIndex != transitionVariationIndex)
            {

                var count = mVariations.Count;
                for (int a = 0; a < count; a++)
                {
                    var variations = mVariations[a];

                    var actualVariations = variations.Variations;
                    // A set with a null variations array only raises a visual warning, and its
                    // template is left unchanged.
                    if (actualVariations != null)
                    {
                        // The current variation supplies the base albedo, normal and data textures
                        // of the transition material.
                        var materialSrc = actualVariations[variationIndex].GetComponentInChildren<Renderer>().sharedMaterial;

                        // The target index is checked against the array length, and the target
                        // object is checked for null, before its renderer is read.
                        if(transitionVariationIndex >= actualVariations.Length)
                        {
                            throw new Exception("Missing variations on object: " + variations.Name);
                        }
                        var gameObject = actualVariations[transitionVariationIndex];
                        if (gameObject == null)
                        {
                            throw new Exception("Missing variation for: " + variations.Name);
                        }
                        var renderer = gameObject.GetComponentInChildren<Renderer>();
                        var materialTran = renderer.sharedMaterial;
                        var materialDest = mModels[a].GetComponentInChildren<Renderer>().sharedMaterial;


                        // The transition shader receives two texture sets: the base set from
                        // materialSrc and the target set from materialTran. Transition starts at
                        // 0, so the model keeps the look of variationIndex until
                        // setTransitionProperties raises the value.
                        materialDest.shader = mTransitionShader;
                        materialDest.mainTexture = materialSrc.mainTexture;
                        materialDest.SetTexture(ShaderId.Normal, materialSrc.GetTexture(ShaderId.Normal));
                        materialDest.SetTexture(ShaderId.Data, materialSrc.GetTexture(ShaderId.Data));

                        // The target albedo is read from the Albedo property of the target
                        // material, while the base albedo comes from mainTexture.
                        materialDest.SetTexture(ShaderId.AlbedoTransition, materialTran.GetTexture(ShaderId.Albedo));
                        materialDest.SetTexture(ShaderId.NormalTransition, materialTran.GetTexture(ShaderId.Normal));
                        materialDest.SetTexture(ShaderId.DataTransition, materialTran.GetTexture(ShaderId.Data));

                        materialDest.SetFloat(ShaderId.Transition, 0.0f);
                    }
                    else
                    {
                        ErrorManager.visualWarning("No variations on object: " + variations.Name, 120.0f);
                    }
                }
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setTransitionProperties(float transition)
        {
            // Only the blend value changes here. setInitialTransitionProperties has to have set
            // the shader and the target textures first for the value to have a visible effect.
            var count = mVariations.Count;
            for (int a = 0; a < count; a++)
            {
                var materialDest = mModels[a].GetComponentInChildren<Renderer>().sharedMaterial;

                materialDest.SetFloat(ShaderId.Transition, transition);
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void createProps(GameObject terrainObject, TerrainParameters terrainParameters, EnvironmentDefinition environment, RandomGenerator random)
        {
            var terrainSize = terrainParameters.Main.getTerrainSize();
            // The collision grid is sized from the terrain's x extent alone, floored to an int;
            // for example, 1024.7 becomes 1024.
            var terrainSizeI = Mathf.FloorToInt(terrainSize.x);
            // A new helper is made on every call, so footprints from an earlier createProps are
            // discarded.
            mCollisionHelper = new PropCollisionHelper(terrainSizeI);

            var propParameters = terrainParameters.Props;

            // Create the prop object holder...
            var propsObj = new GameObject();
            propsObj.transform.parent = terrainObject.transform;
            propsObj.name = "Props";

            // Create all the prop sets
            int propSetCount = propParameters.PropSets.Length;
            for (int i = 0; i < propSetCount; i++)
            {
                var propSet = propParameters.PropSets[i];

                // Sets are processed in array order and all of them mark the shared collision
                // grid. Sets earlier in the array therefore claim space before later minable sets
                // test it.
                createPropSet(terrainParameters, environment, propSet, propsObj, random);

            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        void createPropSet(TerrainParameters parameters, EnvironmentDefinition environment, PropSetParameters propSet, GameObject parentObject, RandomGenerator random)
        {
            var terrainSize = parameters.Main.getTerrainSize();

            var propSpread = propSet.Spread;
            // Each grid point is jittered by up to 0.35 of the spread along x and along z. For
            // example, a spread of 20 gives up to ±7.
            var propHalfSpread = propSpread * 0.35f;
            // Prop heights are measured above 10% of the terrain's vertical size. For example, a
            // terrain 600 high puts height 0 at y 60.
            var terrainBaseOffset = 0.1f * terrainSize.y;

            // A set that produces resources becomes minable props. Its density is scaled by the
            // environment's ResourceFactor, it keeps away from the border, and it checks the
            // collision grid.
            var createMinables = propSet.ProducedResources.Length > 0;

            // For example, Amount 0.3 with ResourceFactor 0.5 gives each grid point a 0.15 chance;
            // sets without resources use Amount as is.
            float createProb = createMinables ? propSet.Amount * environment.ResourceFactor : propSet.Amount;

            // Create the models

            float minableExcludedPerimeter = 256.0f;

            // One template is registered per model set of this prop set, even if no prop ends up
            // placed.
            var modelPool = new GameObject[propSet.Models.Length];
            for (int i = 0; i < propSet.Models.Length; i++)
            {
                modelPool[i] = addModel(propSet.Models[i], propSet.Name);
            }

            // The loops walk a grid with step Spread, and each point rolls once. For example, a
            // 1024 by 1024 terrain with spread 16 gives 64 × 64 points.
            for (float px = 0.0f; px < terrainSize.x; px += propSpread)
            {
                for (float pz = 0.0f; pz < terrainSize.z; pz += propSpread)
                {
                    // Random values are drawn in a fixed order per grid point, and filters in
                    // between can skip later draws. Adding, removing or reordering a draw shifts
                    // every later placement produced from the same generator state.
                    float createRoll = random.range01();
                    if (createRoll <= createProb)
                    {
                        // Minable props must lie more than 256 units inside every edge; plain
                        // props can sit anywhere on the grid.
                        if (!createMinables || (px > minableExcludedPerimeter && px < terrainSize.x - minableExcludedPerimeter && pz > minableExcludedPerimeter && pz < terrainSize.z - minableExcludedPerimeter))
                        {
                            var offsetVec = new Vector3(px, 0, pz) + new Vector3(random.range(-propHalfSpread, propHalfSpread), 0, random.range(-propHalfSpread, propHalfSpread));

                            // Only minable props test the collision grid, but every placed prop
                            // marks it through createProp.
                            if (!createMinables || !mCollisionHelper.isBlocked(offsetVec))
                            {
                                RaycastHit hit;
                                // The ray starts 10000 units up and has no layer mask, so the
                                // first hit can be any collider in the default raycast layers, not
                                // only the terrain.
                                if (Physics.Raycast(new Ray(offsetVec + new Vector3(0, 10000.0f, 0), Constants.Vector3Down), out hit))
                                {
                                    var height = hit.point.y - terrainBaseOffset;

                                    if (height > propSet.AltitudeRange.Min && height < propSet.AltitudeRange.Max)
                                    {
                                        // Now this defines the slope, not the normal...
                                        var normalAngle = Vector3.Angle(hit.normal, Constants.Vector3Up);

                                        // Both the altitude and slope bounds are exclusive, so a
                                        // value exactly on Min or Max is rejected.
                                        if (normalAngle > propSet.AngleRange.Min && normalAngle < propSet.AngleRange.Max)
                                        {
                                            createProp(propSet, modelPool, parentObject, random, hit.point, hit.normal);
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        void createProp(PropSetParameters propSet, GameObject[] models, GameObject parentObject, RandomGenerator random, Vector3 position, Vector3 normal)
        {
            // The same check as in createPropSet decides whether this prop becomes a minable.
            var createMinables = propSet.ProducedResources.Length > 0;

            // The chosen variation is also stored in the Minable, so it refers to the prop's
            // position in propSet.Models.
            int variation = random.range(0, models.Length);

            // The copy is cloned from the inactive template, so it shares the template's material
            // and follows later variation and transition changes.
            var prefab = GameObject.Instantiate(models[variation]);
            prefab.transform.parent = parentObject.transform;

            prefab.transform.position = position;
            // The scale is uniform within 1 ± ScaleVariance; for example, 0.2 gives a scale
            // between 0.8 and 1.2.
            prefab.transform.localScale = Vector3.one * random.range(1.0f - propSet.ScaleVariance, 1.0f + propSet.ScaleVariance);
            prefab.SetActive(true);

            if (propSet.UseTerrainOrientation)
            {
                // The up axis is aligned to the surface normal first, and a random yaw is then
                // multiplied onto that rotation. The prop therefore spins around its tilted up
                // axis rather than world up.
                prefab.transform.up = normal;
            }
            prefab.transform.rotation *= Quaternion.Euler(0, random.range(0.0f, 360.0f), 0);

            Minable minable = null;
            if (createMinables)
            {
                // The index passed is the list count before adding, which equals the minable's
                // position in mMinables. -1 fills the slot that deposits use for their prototype
                // index, and no exhausted model is given.
                minable = new Minable(mMinables.Count, -1, variation, prefab, null, propSet.ContextAction, propSet.ProducedResources, propSet.MiningTech, MinableFlags.Selection3d | MinableFlags.NavCollision);
                mMinables.Add(minable);
            }
            // The size estimate is 6 times the product of the mesh's local half-extents, which
            // ignores the random scale. For example, half-extents of 2, 3 and 2 give 72, which is
            // the medium layer; above 150 is large, and 25 or less is small.
            var extents = prefab.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
            var volume = extents.extents.x * extents.extents.y * extents.extents.z * 6;

            var layer = TerrainConstants.SmallPropsLayerIndex;
            if (volume > 150)
            {
                layer = TerrainConstants.LargePropsLayerIndex;
            }
            else if (volume > 25)
            {
                layer = TerrainConstants.MediumPropsLayerIndex;
            }
            prefab.layer = layer;

            // Every placed prop is recorded with its minable, or null if it has none, for
            // initNavigation and getProps.
            mProps.Add(new PropData(prefab, minable));

            // The footprint is marked right away, so later minable props and deposits in the same
            // generation avoid this prop.
            setPropCollisionsBlocked(prefab);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void createBackdrops(GameObject terrainObject, TerrainParameters parameters, RandomGenerator random)
        {
            var backdropParameters = parameters.Backdrops;

            // Create the backdrop object holder...
            var backdropObj = new GameObject();
            backdropObj.transform.parent = terrainObject.transform;
            backdropObj.name = "Backdrops";

            var terrainSize = parameters.Main.getTerrainSize();
            var halfSize = terrainSize * 0.5f;
            // The radius is half the diagonal of a square of the terrain's x size; for example,
            // 1024 gives about 724, so layer rings start at the terrain corners.
            var radius = terrainSize.x * 1.41421356f * 0.5f;

            if (backdropObj != null)
            {
                // Create each layer
                for (int i = 0; i < backdropParameters.Layers.Length; i++)
                {
                    var layerParameters = backdropParameters.Layers[i];


                    // Create the models

                    var modelPool = new GameObject[layerParameters.Models.Length];
                    for (int a = 0; a < layerParameters.Models.Length; a++)
                    {
                        modelPool[a] = addModel(layerParameters.Models[a], backdropParameters.Layers[i].Name);
                    }

                    // create backdrops for this layer...
                    var distance = radius + layerParameters.Distance;
                    // Each layer starts at its own random angle.
                    var angleOffset = random.range(0.0f, Mathf.PI * 2.0f);

                    // Layer i gets i extra models; for example, Count 10 on layer 2 places 12.
                    var count = layerParameters.Count + i;
                    for (var a = 0; a < count; a++)
                    {
                        // Model a sits at the start angle plus 2π·a/(count−1), plus up to π/4 of
                        // jitter. For example, count 9 gives steps of 45°.
                        var angle = angleOffset + Mathf.PI * 2.0f * a / (count - 1) + random.range(0.0f, Mathf.PI * 0.25f);
                        // The ring is pushed outward by 10% to 30% of the distance in a four-lobed
                        // pattern. When cos(4θ) is 1 the factor is 0.5 × 0.2, giving +10%; when it
                        // is −1 the factor is 1.5 × 0.2, giving +30%.
                        var altered = distance + (1.0f - Mathf.Cos(angle * 4.0f) * 0.5f) * distance * 0.2f;
                        var x = altered * Mathf.Cos(angle);
                        var z = altered * Mathf.Sin(angle);

                        var model = modelPool[random.range(0, modelPool.Length)];
                        var prefab = GameObject.Instantiate(model);
                        prefab.SetActive(true);
                        prefab.transform.parent = backdropObj.transform;

                        // Positions are centred on the terrain's middle at y 0, with no raycast to
                        // the ground.
                        prefab.transform.position = new Vector3(halfSize.x + x, 0.0f, halfSize.z + z);
                        prefab.transform.localScale = random.range(backdropParameters.ScaleRange.Min, backdropParameters.ScaleRange.Max) * Vector3.one;

                        // Each backdrop faces the terrain centre and then gets up to ±5° of random
                        // yaw.
                        prefab.transform.forward = -new Vector3(x, 0.0f, z).normalized;
                        prefab.transform.rotation *= Quaternion.Euler(0.0f, random.range(-5.0f, 5.0f), 0.0f);

                        prefab.name = "Backdrop" + i + "_" + a;
                    }
                }
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void createDeposits(GameObject terrainObject, TerrainParameters parameters, EnvironmentDefinition environment, RandomGenerator random)
        {
            var terrainSize = parameters.Main.getTerrainSize();
            // This is the heightmap cell size in world units; for example, a 1024 terrain with a
            // 1025 heightmap gives a step of 1. Deposit positions are snapped to it.
            var heightmapStep = terrainSize.x / (parameters.getHeightmapSize() - 1);

            var depositParameters = parameters.Deposits;
            var terrainDim = terrainSize.x;
            var protoypeCount = depositParameters.Prototypes.Length;
            var terrainBaseHeight = 0.1f * terrainSize.y;


            // Prepare object
            var depositObject = new GameObject();
            depositObject.transform.parent = terrainObject.transform;
            depositObject.name = "Deposits";

            // NOTE: we could always create resources in the given areas only, causing a better distribution (but less gameplay free reign)
            float excludedArea = 256;


            // Create the models...
            var modelPool = new GameObject[depositParameters.Prototypes.Length][];
            // Runs parallel to modelPool. Entries stay null for prototypes that have no exhausted
            // models.
            var modelPoolExahausted = new GameObject[depositParameters.Prototypes.Length][];
            for (int a = 0; a < modelPool.Length; a++)
            {
                var models = depositParameters.Prototypes[a].Models;
                var modelsExhausted = depositParameters.Prototypes[a].ExhaustedModels;

                modelPool[a] = new GameObject[models.Length];
                // Sized by the normal model count, so each prototype with ExhaustedModels needs at
                // least as many of them as Models, or the lookup below goes out of range.
                modelPoolExahausted[a] = new GameObject[models.Length];

                for (int i = 0; i < models.Length; i++)
                {
                    var protoName = depositParameters.Prototypes[a].Name;

                    // Normal and exhausted models both go through addModel, so both follow
                    // variation and transition changes.
                    modelPool[a][i] = addModel(models[i], protoName);
                    if (modelsExhausted != null && modelsExhausted.Length > 0)
                    {
                        modelPoolExahausted[a][i] = addModel(modelsExhausted[i], protoName + "Exhausted");
                    }
                }
            }

            // Deposits use a 10-unit grid inside the 256-unit margin. At each point a prototype is
            // picked at random first, and if the environment lacks that deposit the point produces
            // nothing. Each prototype's density therefore falls as more prototypes are defined.
            for (float pz = excludedArea; pz < terrainDim - excludedArea; pz += 10.0f)
            {
                for (float px = excludedArea; px < terrainDim - excludedArea; px += 10.0f)
                {
                    int protoId = random.range(0, protoypeCount);
                    float createProb = random.range01();

                    var prototype = depositParameters.Prototypes[protoId];

                    if (environment.hasDeposit(prototype.Name))
                    {
                        // The chance per point is Abundance × ResourceFactor; for example, 0.1 and
                        // 2 give 0.2.
                        if (createProb <= prototype.Abundance * environment.ResourceFactor)
                        {
                            var offsetVec = new Vector3(pz, 0, px) + new Vector3(random.range(-3.0f, 3.0f), 0, random.range(-3.0f, 3.0f));
                            // The position is jittered by up to ±3 units and then snapped to the
                            // heightmap grid.
                            offsetVec = MathUtil.Quantize(offsetVec, heightmapStep);

                            RaycastHit hit;
                            // The ray starts 1000 units up and has no layer mask, so it can hit
                            // placed props as well as the terrain.
                            if (Physics.Raycast(new Ray(offsetVec + new Vector3(0, 1000.0f, 0), Constants.Vector3Down), out hit))
                            {
                                var height = hit.point.y - terrainBaseHeight;

                                if (height > depositParameters.MinHeight && height < depositParameters.MaxHeight)
                                {
                                    var normalAngle = Vector3.Angle(hit.normal, Constants.Vector3Up);

                                    // Only surfaces steeper than 35 degrees accept deposits.
                                    if (normalAngle > 35.0f)
                                    {
                                        var variation = random.range(0, modelPool[protoId].Length);

                                        // This needs the collision grid built by createProps.
                                        // Deposits test the grid but never mark it, so they don't
                                        // block each other.
                                        if (!mCollisionHelper.isBlocked(hit.point))
                                        {
                                            var prefab = createDepositDecal(prototype, modelPool[protoId][variation], hit.point, hit.normal);
                                            prefab.SetActive(true);
                                            prefab.transform.parent = depositObject.transform;

                                            GameObject exhaustedModel = null;
                                            if(prototype.ExhaustedModels != null && prototype.ExhaustedModels.Length > 0)
                                            {
                                                // The exhausted template with the same variation
                                                // index is used, so a prototype's exhausted models
                                                // line up with its normal models by position.
                                                exhaustedModel = modelPoolExahausted[protoId][variation];
                                            }

                                            // Deposit minables store their prototype index and
                                            // variation, and use "Mine" as their context action.
                                            mMinables.Add(new Minable(mMinables.Count, protoId, variation, prefab, exhaustedModel, "Mine", prototype.ProducedResources, prototype.MiningTech, MinableFlags.Selection3d | MinableFlags.Buildable | MinableFlags.Deposit));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        GameObject createDepositDecal(DepositPrototypeParameters protoype, GameObject model, Vector3 position, Vector3 normal)
        {
            var prefab = GameObject.Instantiate(model);
            // Up is set before right and forward are read, so the four probes lie in the plane of
            // the first hit's normal.
            prefab.transform.up = normal;

            prefab.transform.position = position;
            prefab.name = protoype.Name + "Deposit";

            prefab.layer = TerrainConstants.SmallPropsLayerIndex; // Same as small props

            var prefabTransform = prefab.transform;

            // GetComponentInChildren returns null when there is no MeshFilter, and that case
            // becomes an exception naming the template.
            var mesh = prefab.GetComponentInChildren<MeshFilter>();
            if(mesh == null)
            {
                throw new Exception("Model " + model.name + ", has no mesh in it");
            }

            // The probes sit half a half-extent, a quarter of the mesh's width or depth, from the
            // centre. Each starts 100 units out along the normal and casts 200 units back against
            // the terrain layer only.
            var extents = mesh.sharedMesh.bounds.extents * 0.5f;
            var up = normal * 100.0f;

            // NOTE: temp, we should use ray lenghts and normals...
            RaycastHit hitEast;
            var hitEastRay = Physics.Raycast(new Ray(position + prefabTransform.right * extents.x + up, -normal), out hitEast, 200.0f, TerrainConstants.TerrainLayerMask);
            RaycastHit hitWest;
            var hitWestRay = Physics.Raycast(new Ray(position - prefabTransform.right * extents.x + up, -normal), out hitWest, 200.0f, TerrainConstants.TerrainLayerMask);
            RaycastHit hitNorth;
            var hitNorthRay = Physics.Raycast(new Ray(position + prefabTransform.forward * extents.z + up, -normal), out hitNorth, 200.0f, TerrainConstants.TerrainLayerMask);
            RaycastHit hitSouth;
            var hitSouthRay = Physics.Raycast(new Ray(position - prefabTransform.forward * extents.z + up, -normal), out hitSouth, 200.0f, TerrainConstants.TerrainLayerMask);

            // All four probes must hit the terrain, otherwise generation throws.
            if(!hitEastRay || !hitWestRay || !hitNorthRay || !hitSouthRay)
            {
                throw new Exception("Could not find floor for decal: " + protoype.Name + ", at: " + position);
            }

            // The final position is the average of the four hits. Up becomes the normal of the
            // plane through them; on flat ground with half-extents a and b, (−2a,0,0) × (0,0,2b) =
            // (0,4ab,0), which points up.
            var newPosition = (hitEast.point + hitWest.point + hitNorth.point + hitSouth.point) * 0.25f;
            var rotation = Vector3.Cross(hitWest.point - hitEast.point, hitNorth.point - hitSouth.point).normalized;

            prefab.transform.position = newPosition;
            prefab.transform.up = rotation;

            return prefab;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public MinableRef minableCast(Ray ray)
        {
            // Keeps the nearest active minable that intersectsRay reports as hit. Because only a
            // strictly smaller distance replaces the current one, ties keep the earlier index;
            // with no hit the method returns null.
            float minDistance = float.MaxValue;
            int minIndex = -1;
            var count = mMinables.Count;
            for (int i = 0; i < count; i++)
            {
                var minable = mMinables[i];
                if (minable != null && minable.isActive())
                {
                    float dist = float.MaxValue;
                    if (minable.intersectsRay(ray, out dist))
                    {
                        if (dist < minDistance)
                        {
                            minIndex = i;
                            minDistance = dist;
                        }
                    }
                }
            }

            if (minIndex != -1)
            {
                return new MinableRef(minIndex);
            }

            return null;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public List<MinableRef> findMinables(Vector3 position, float radius, string resourceId)
        {
            List<MinableRef> minables = new List<MinableRef>();

            var count = mMinables.Count;
            // Squared distances are compared, so no square root is needed; for example, radius 10
            // compares against 100. The bound is exclusive, and unlike minableCast, isActive is
            // not checked.
            float sqrRadius = radius * radius;
            for (int i = 0; i < count; i++)
            {
                var minable = mMinables[i];
                if (minable != null && minable.getResourceType().getId() == resourceId)
                {
                    // Minables whose amount is zero or below are skipped even when in range.
                    if (minable.getAmount() > 0)
                    {
                        var distance = minable.getPosition() - position;
                        if (distance.sqrMagnitude < sqrRadius)
                        {
                            minables.Add(new MinableRef(i));
                        }
                    }
                }
            }

            return minables;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public Minable getMinable(int index)
        {
            // The index is the one held by MinableRef, that is, the position in mMinables; an
            // index outside the list throws.
            return mMinables[index];
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public List<Minable> getMinables()
        {
            // Returns the list itself rather than a copy.
            return mMinables;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public List<Minable> getModifiedMinables()
        {
            // Collects the minables that report isModified; applyMinables copies such a list back
            // onto the stored minables.
            List<Minable> modifiedMinables = new List<Minable>();

            var count = mMinables.Count;
            for (int i = 0; i < count; i++)
            {
                var minable = mMinables[i];
                if (minable != null && minable.isModified())
                {
                    modifiedMinables.Add(minable);
                }
            }

            return modifiedMinables;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void applyMinables(List<Minable> minables)
        {
            var count = minables.Count;
            for (int i = 0; i < count; i++)
            {
                var minable = minables[i];

                // Each incoming minable is matched to a stored one by its index, and its state is
                // copied onto the existing entry. This list has to have been built in the same
                // order as when those indices were taken.
                mMinables[minable.getIndex()].initState(minable);
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void addPropCollisions(List<PropData> props)
        {
            // Turns off the navigation nodes under each prop; props whose GameObject is null are
            // skipped.
            var propsCount = props.Count;
            for (int i = 0; i < propsCount; i++)
            {
                var prop = props[i];

                var propObject = prop.getGameObject();
                if (propObject != null)
                {
                    setPropNodesActive(propObject, false);
                }
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setPropNodesActive(GameObject propObject, bool active)
        {
            // Needs a current EntityManager instance.
            var navGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

            // Children tagged CollisionSphere give one circle each, with a radius of half the
            // sphere's x scale. Without them, a single circle covers the root mesh bounds, using
            // the larger of the x and z half-extents.
            var spheres = Util.getObjectsWithTextTag(propObject, "CollisionSphere");
            if (spheres != null && spheres.Length > 0)
            {
                var count = spheres.Length;
                for (int a = 0; a < count; a++)
                {
                    navGraph.setActive(spheres[a].transform.position, spheres[a].transform.localScale.x * 0.5f, active);
                }
            }
            else
            {
                // The fallback needs a MeshFilter on the root object itself.
                var filter = propObject.GetComponent<MeshFilter>();
                var bounds = filter.sharedMesh.bounds;

                navGraph.setActive(propObject.transform.position + bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z), active);
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void setPropCollisionsBlocked(GameObject propObject)
        {
            // Uses the same footprint rule as setPropNodesActive, so the collision grid and the
            // navigation graph cover the same area for each prop.
            var spheres = Util.getObjectsWithTextTag(propObject, "CollisionSphere");
            if (spheres != null && spheres.Length > 0)
            {
                var count = spheres.Length;
                for (int a = 0; a < count; a++)
                {
                    mCollisionHelper.setBlocked(spheres[a].transform.position, spheres[a].transform.localScale.x * 0.5f);
                }
            }
            else
            {
                var filter = propObject.GetComponent<MeshFilter>();
                var bounds = filter.sharedMesh.bounds;

                mCollisionHelper.setBlocked(propObject.transform.position + bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z));
            }
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public bool validateDeposit(Minable minable)
        {
            // A deposit is valid only when the navigation node at its position exists and is
            // active. Nodes that initNavigation switched off under props make deposits there
            // invalid.
            var navGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

            var node = navGraph.getNode(minable.getPosition());

            if ((node == null) || !node.isActive())
            {
                return false;
            }

            return true;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public List<PropData> getProps()
        {
            // Returns the list itself rather than a copy.
            return mProps;
        }
    }
}
