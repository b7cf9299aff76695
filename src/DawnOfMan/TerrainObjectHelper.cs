/*
 * Splits one generated map into a square grid of Unity Terrain chunks and then edits those chunks
 * in place during play. init must run first, then initComponent once per chunk, then
 * initTerrainNeighbours once every chunk exists, and then onGenerationDone, which snapshots the
 * generated trees that later tree queries, restores and save diffs compare against. Texture
 * painting, flattening and detail clearing all work the same way: read a rectangle in global grid
 * cells, change it, and write it back through helpers that split it over up to four neighbouring
 * chunks. Trees are addressed by chunk and instance index, so most removals mark an instance
 * rather than delete it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using MeldeMex;


namespace DawnOfMan
{

    /// <summary>
    /// Keeps its state in instance fields, except the lazily filled shader property id arrays,
    /// which are static and so shared by every instance.
    /// </summary>
    public class TerrainObjectHelper
    {
        /// <summary>
        /// Parent object named Patches, created by init under the given terrain object;
        /// initComponent parents each chunk's GameObject here.
        /// </summary>
        private GameObject mPatchesObject;
        /// <summary>
        /// Per-chunk copy of the tree instances taken by onGenerationDone, indexed like
        /// mTerrainComponents. It stays null until then, so getOriginalTreeHeight, restoreTree,
        /// applyModifiedTreeInstances and getModifiedTreeInstances need that call first. Instance
        /// indices below a chunk's snapshot length are generated trees; higher indices are trees
        /// added afterwards.
        /// </summary>
        private TreeInstance[,][] mOriginalInstances;

        /// <summary>
        /// Chunk grid indexed [x, z] in chunk units. init sizes it Chunks by Chunks and
        /// initComponent fills it; chunk (i, j) sits at world position (i * ChunkSize.x, 0, j *
        /// ChunkSize.z).
        /// </summary>
        private Terrain[,] mTerrainComponents;
        /// <summary>
        /// Every TerrainData built by initComponent, kept so destroy can detach their splat
        /// prototypes and release them.
        /// </summary>
        private ObjectList<TerrainData> mExtraTerrainData = new ObjectList<TerrainData>();
        private TerrainParameters mParameters;
        private SplatPrototype[] mSplatPrototypes;
        private TreePrototype[] mTreePrototypes;
        private DetailPrototype[] mDetailPrototypes;
        private Material mMaterial;
        /// <summary>
        /// Draw distance for detail objects. It is written to the DetailDistance global shader
        /// value and copied to each chunk's detailObjectDistance when that chunk is created.
        /// </summary>
        private float mDetailDistance = 150.0f;
        /// <summary>
        /// Detail density, copied to each chunk's detailObjectDensity when that chunk is created.
        /// </summary>
        private float mDetailDensity = 0.5f;
        /// <summary>
        /// Horizontal reach from the camera within which trees can be picked or can block
        /// placement. The squared form is compared with sqrMagnitude, so no square root is taken.
        /// </summary>
        private const float SelectionDistance = 150.0f;
        private const float SqrSelectionDistance = SelectionDistance * SelectionDistance;
        /// <summary>
        /// Property id for the shared transition factor, looked up once for all instances.
        /// </summary>
        private static readonly int ShaderIdTransition = Shader.PropertyToID("_Transition");
        private Shader mTerrainShader;
        private Shader mTerrainTransitionShader;
        /// <summary>
        /// Property ids for _TransitionSplat0 upward and _NormalTransition0 upward. Each array is
        /// built on first use with one entry per texture of the season seen at that moment. Because
        /// the arrays are static, later calls and other instances reuse that length.
        /// </summary>
        private static int[] ShaderIdTransitionSplats;
        private static int[] ShaderIdNormalTransitions;

        public TerrainObjectHelper()
        {
        }

        /// <summary>
        /// Must be called before any other method. It sizes the chunk grid from
        /// parameters.Main.Chunks, keeps the parameters and prototype arrays that initComponent
        /// copies into every chunk, creates the Patches parent and loads the material template.
        /// Both terrain shaders are looked up by name here so the season methods can swap them
        /// later. A missing material throws, so no chunk is ever built without a template.
        /// </summary>
        public void init(GameObject terrainObject, TerrainParameters parameters, SplatPrototype[] splatPrototypes, TreePrototype[] treePrototypes, DetailPrototype[] detailProtypes)
        {
            int chunks = parameters.Main.Chunks;

            mTerrainShader = Shader.Find("DawnOfMan/Terrain");
            mTerrainTransitionShader = Shader.Find("DawnOfMan/TerrainTransition");

            mTerrainComponents = new Terrain[chunks, chunks];
            mParameters = parameters;


            mSplatPrototypes = splatPrototypes;
            mTreePrototypes = treePrototypes;
            mDetailPrototypes = detailProtypes;

            mPatchesObject = new GameObject();
            mPatchesObject.name = "Patches";
            mPatchesObject.transform.parent = terrainObject.transform;

            mMaterial = ResourceUtil.instantiate<Material>("Terrain/Ground/MaterialTerrain");
            if (mMaterial == null)
            {
                throw new Exception("Could not load terrain material");
            }
            // Pushes the starting detail distance to shaders before any chunk exists;
            // setDetailDistance updates the same global later.
            Shader.SetGlobalFloat(TerrainShaderIds.DetailDistance, mDetailDistance);
        }

        /// <summary>
        /// Detaches the shared splat prototype array from each TerrainData that initComponent
        /// created before the list releases them, then destroys the material template loaded in
        /// init.
        /// </summary>
        public void destroy()
        {
            int length = mExtraTerrainData.getObjectCount();
            for (int i = 0; i < length; i++)
            {
                TerrainData terrainData = mExtraTerrainData.getObject(i);
                terrainData.splatPrototypes = null;
            }
            mExtraTerrainData.destroy();
            UnityEngine.Object.Destroy(mMaterial);
        }

        /// <summary>
        /// Returns the chunk at grid index (i, j) with no range check, so an index outside
        /// 0..Chunks-1 throws.
        /// </summary>
        public Terrain getComponent(int i, int j)
        {
            return mTerrainComponents[i, j];
        }

        /// <summary>
        /// Builds one chunk from the full generated map. It copies the chunk's window of heights,
        /// splat weights and detail layers into a new TerrainData, creates the Terrain object under
        /// Patches, stores it in the grid and then adds the trees that fall inside it. Heightmap
        /// windows start every heightmapSize - 1 samples, so neighbouring chunks share their border
        /// row and column; alphamap and detail windows start every full chunk size and do not
        /// overlap. For example, with heightmapSize 129, chunk x = 2 starts at sample 256, which is
        /// also the last sample of chunk 1.
        /// </summary>
        public void initComponent(Vector2i chunkIndex, GeneratedTerrain generatedTerrain)
        {
            float[,] heightmap = generatedTerrain.getHeightmap();
            float[,,] alphamap = generatedTerrain.getAlphamap();
            int[][,] details = generatedTerrain.getDetails();

            // Per-chunk resolutions come from each map layer's getChunkSize. The whole-map sizes
            // are needed to index the full heightmap and detail arrays.
            int detailSize = mParameters.Details.getChunkSize();
            int heightmapSize = mParameters.Heightmap.getChunkSize();
            int alphamapSize = mParameters.Alphamap.getChunkSize();
            int heightmapTerrainSize = mParameters.getHeightmapSize();
            int detailTerrainSize = mParameters.getDetailSize();
            Vector3 chunkSize = mParameters.Main.ChunkSize;

            TreeInstance[] treeInstances = generatedTerrain.getTreeInstances();
            TerrainData terrainData = new TerrainData();
            // Detail resolution equals the chunk's detail size, with 32 passed as the per-patch
            // resolution.
            terrainData.SetDetailResolution(detailSize, 32);
            terrainData.heightmapResolution = heightmapSize;
            terrainData.alphamapResolution = alphamapSize;
            terrainData.baseMapResolution = alphamapSize;
            terrainData.size = mParameters.Main.ChunkSize;
            // Every chunk gets the same prototype arrays, so layer i means the same splat texture,
            // tree or detail in all chunks.
            terrainData.splatPrototypes = mSplatPrototypes;
            terrainData.treePrototypes = mTreePrototypes;
            terrainData.detailPrototypes = mDetailPrototypes;
            terrainData.wavingGrassTint = DetailHelper.GrassColor;

            // Heights must be set before the trees are placed further down, because
            // getChunkInstances samples this chunk's heights.
            terrainData.SetHeights(0, 0, getHeightmapChunk(heightmap, heightmapTerrainSize, chunkIndex.x * (heightmapSize - 1), chunkIndex.y * (heightmapSize - 1), heightmapSize));
            terrainData.SetAlphamaps(0, 0, getAlphamapChunk(alphamap, chunkIndex.x * alphamapSize, chunkIndex.y * alphamapSize, alphamapSize));
            // One detail layer is copied per detail prototype, so details must hold at least that
            // many layers.
            for (int i = 0; i < mDetailPrototypes.Length; i++)
            {
                terrainData.SetDetailLayer(0, 0, i, getDetailChunk(details[i], detailTerrainSize, chunkIndex.x * detailSize, chunkIndex.y * detailSize, detailSize));
            }

            GameObject terrainObject = Terrain.CreateTerrainGameObject(terrainData);
            terrainObject.transform.SetParent(mPatchesObject.transform);
            // Chunk index y maps to world z, matching getChunk and treeToWorldPosition.
            terrainObject.transform.position = new Vector3(chunkSize.x * chunkIndex.x, 0.0f, chunkSize.z * chunkIndex.y);
            terrainObject.name = "Patch (" + chunkIndex.x + ", " + chunkIndex.y + ")";
            terrainObject.layer = LayerMask.NameToLayer("Terrain");

            Terrain terrain = terrainObject.GetComponent<Terrain>();
            // initTerrainNeighbours reads every grid entry, so each chunk must be stored here
            // before that call.
            mTerrainComponents[chunkIndex.x, chunkIndex.y] = terrain;

            terrain.basemapDistance = 2000.0f;
            terrain.castShadows = false;
            terrain.basemapDistance = 4000.0f;
            terrain.detailObjectDistance = mDetailDistance;
            terrain.detailObjectDensity = mDetailDensity;
            terrain.heightmapPixelError = 2.0f;
            // Uses the Custom material type with the shared mMaterial as template.
            // setInitialTransitionProperties, setTransitionParameters and setSeasonProperties
            // change this material through chunk (0, 0).
            terrain.materialType = Terrain.MaterialType.Custom;
            terrain.materialTemplate = mMaterial;
            terrain.collectDetailPatches = false;

            // Trees are added one at a time, so their instance indices follow the order of the
            // generated list filtered to this chunk. onGenerationDone later snapshots them as the
            // originals.
            List<TreeInstance> chunkTreeInstances = getChunkInstances(terrain, treeInstances, mParameters, chunkIndex.x, chunkIndex.y);
            int chunkTreeInstancesCount = chunkTreeInstances.Count;
            for (int i = 0; i < chunkTreeInstancesCount; i++)
            {
                terrain.AddTreeInstance(chunkTreeInstances[i]);
            }

            mExtraTerrainData.add(terrainData);
        }

        /// <summary>
        /// Links each chunk to its four grid neighbours so Unity can match their edges. Chunks on
        /// the grid border get null on their outward sides. Every initComponent call must come
        /// before this one.
        /// </summary>
        public void initTerrainNeighbours()
        {
            int chunks = mParameters.Main.Chunks;
            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    Terrain left = (i > 0) ? mTerrainComponents[i - 1, j] : null;
                    Terrain right = (i < chunks - 1) ? mTerrainComponents[i + 1, j] : null;
                    Terrain bottom = (j > 0) ? mTerrainComponents[i, j - 1] : null;
                    Terrain top = (j < chunks - 1) ? mTerrainComponents[i, j + 1] : null;
                    // Unity's argument order is left, top, right, bottom. top is j + 1 because j
                    // grows along world z.
                    mTerrainComponents[i, j].SetNeighbors(left, top, right, bottom);
                }
            }
        }

        /// <summary>
        /// Copies a chunkSize by chunkSize window that starts at global sample (x, y) from a
        /// heightmap indexed [x, y]. It transposes the window into [y, x] order, the row-by-z
        /// layout that TerrainData.SetHeights takes. For example, heightmap[x + 3, y + 5] lands in
        /// chunk[5, 3]. The window must lie inside the source array.
        /// </summary>
        public float[,] getHeightmapChunk(float[,] heightmap, int heightmapSize, int x, int y, int chunkSize)
        {
            float[,] chunk = new float[chunkSize, chunkSize];
            for (int x1 = 0; x1 < chunkSize; x1++)
            {
                for (int y1 = 0; y1 < chunkSize; y1++)
                {
                    chunk[y1, x1] = heightmap[x1 + x, y1 + y];
                }
            }
            return chunk;
        }

        /// <summary>
        /// Applies the same window copy and transpose as getHeightmapChunk to the splat weights,
        /// carrying every texture layer of the source along the third index.
        /// </summary>
        public float[,,] getAlphamapChunk(float[,,] alphamap, int x, int y, int chunkSize)
        {
            int texturesCount = alphamap.GetLength(2);
            float[,,] chunk = new float[chunkSize, chunkSize, texturesCount];
            for (int x1 = 0; x1 < chunkSize; x1++)
            {
                for (int y1 = 0; y1 < chunkSize; y1++)
                {
                    for (int i = 0; i < texturesCount; i++)
                    {
                        chunk[y1, x1, i] = alphamap[x1 + x, y1 + y, i];
                    }
                }
            }
            return chunk;
        }

        /// <summary>
        /// Applies the same window copy and transpose to one detail layer, giving the [y, x] layout
        /// that SetDetailLayer takes.
        /// </summary>
        public int[,] getDetailChunk(int[,] details, int detailSize, int x, int y, int chunkSize)
        {
            int[,] chunk = new int[chunkSize, chunkSize];
            for (int x1 = 0; x1 < chunkSize; x1++)
            {
                for (int y1 = 0; y1 < chunkSize; y1++)
                {
                    chunk[y1, x1] = details[x1 + x, y1 + y];
                }
            }
            return chunk;
        }

        /// <summary>
        /// Picks the trees of chunk (i, j) from a list whose positions are normalized over the
        /// whole terrain, and rewrites each kept position into the chunk's own 0..1 space. Each
        /// chunk owns the half-open range [i / Chunks, (i + 1) / Chunks) in x, and likewise in z,
        /// so a tree on a shared edge goes to exactly one chunk. With 4 chunks, x = 0.6 belongs to
        /// i = 2 (0.5 to 0.75) and becomes 0.4 locally. The height becomes SampleHeight on the
        /// given terrain divided by the y of getTerrainSize(), so that terrain's heights must
        /// already be set.
        /// </summary>
        public List<TreeInstance> getChunkInstances(Terrain terrain, TreeInstance[] treeInstances, TerrainParameters terrainParameters, int i, int j)
        {
            float chunkProportion = 1.0f / terrainParameters.Main.Chunks;
            List<TreeInstance> result = new List<TreeInstance>(treeInstances.Length / 3);
            Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
            int treeCount = treeInstances.Length;
            for (int k = 0; k < treeCount; k++)
            {
                float xOffset = i * chunkProportion;
                float zOffset = j * chunkProportion;

                Vector3 treePosition = treeInstances[k].position;
                if (treePosition.x >= xOffset && treePosition.x < xOffset + chunkProportion && treePosition.z >= zOffset && treePosition.z < zOffset + chunkProportion)
                {
                    TreeInstance treeInstance = treeInstances[k];
                    Vector3 position = (treeInstance.position - new Vector3(xOffset, 0.0f, zOffset)) / chunkProportion;
                    Vector3 localPosition = Vector3.Scale(position, terrainSize);
                    treeInstance.position = new Vector3(position.x, terrain.SampleHeight(localPosition) / terrainSize.y, position.z);
                    result.Add(treeInstance);
                }
            }
            return result;
        }

        /// <summary>
        /// Snapshots each chunk's tree instances as the generated state. Call it after every
        /// initComponent and before any method that reads mOriginalInstances; trees changed or
        /// added later are compared against this snapshot when saving.
        /// </summary>
        public void onGenerationDone()
        {
            int chunks = mTerrainComponents.GetLength(0);
            mOriginalInstances = new TreeInstance[chunks, chunks][];
            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    mOriginalInstances[i, j] = mTerrainComponents[i, j].terrainData.treeInstances;
                }
            }
        }
        /// <summary>
        /// Starts a season change: it swaps the shared material to the transition shader, binds the
        /// incoming season's albedo textures and sets the blend to 0.
        /// </summary>
        public void setInitialTransitionProperties(VisualSetup previousSeason, VisualSetup season)
        {
            setShader(mTerrainTransitionShader);
            setTransitionTextures(season);
            setTransitionParameters(previousSeason, season, 0.0f);
        }
        /// <summary>
        /// Ends a season change by swapping the shared material back to the plain terrain shader.
        /// </summary>
        public void setSeasonProperties(VisualSetup season)
        {
            Material material = mTerrainComponents[0, 0].materialTemplate;
            material.shader = mTerrainShader;
        }
        /// <summary>
        /// Both shader swaps go through chunk (0, 0)'s material template, which initComponent set
        /// to the same mMaterial on every chunk.
        /// </summary>
        private void setShader(Shader shader)
        {
            Material material = mTerrainComponents[0, 0].materialTemplate;
            material.shader = shader;
        }
        /// <summary>
        /// Sets the blend factors for a transition progress value. _Transition rises with progress
        /// up to 0.5 and falls after it, so 0.3 gives 0.3 and 0.8 gives 0.2. The normal blend
        /// follows the same curve doubled, so 0.3 gives 0.6, 0.5 gives 1 and 0.8 gives 0.4. Slots
        /// whose normal map is identical in both seasons get 0, so only normals that change are
        /// blended.
        /// </summary>
        public void setTransitionParameters(VisualSetup previousSeason, VisualSetup season, float transition)
        {
            Material material = mTerrainComponents[0, 0].materialTemplate;
            material.SetFloat(ShaderIdTransition, transition >= 0.5f? (1.0f - transition): transition);
            float normalTransition = transition >= 0.5f ? (1.0f - transition) * 2.0f : transition * 2.0f;
            // The ids are cached on the first call, sized from this season's texture count. Every
            // later pair of seasons must have at least that many textures, since both are indexed
            // up to the cached length.
            if (ShaderIdNormalTransitions == null)
            {
                ShaderIdNormalTransitions = new int[season.Textures.Length];
                for (int i = 0; i < ShaderIdNormalTransitions.Length; i++)
                {
                    ShaderIdNormalTransitions[i] = Shader.PropertyToID("_NormalTransition" + i);
                }
            }
            for (int i = 0; i < ShaderIdNormalTransitions.Length; i++)
            {
                material.SetFloat(ShaderIdNormalTransitions[i], season.Textures[i].Normal == previousSeason.Textures[i].Normal? 0.0f: normalTransition);
            }
        }
        /// <summary>
        /// Builds exactly seven splat layers from the first seven textures of the season, so a
        /// season with fewer throws. Seven is also the layer count that the foundation painting
        /// code assumes.
        /// </summary>
        public SplatPrototype[] createSplatPrototypes(VisualSetup season)
        {
            SplatPrototype[] splatPrototypes = new SplatPrototype[7];
            for (int i = 0; i < splatPrototypes.Length; i++)
            {
                splatPrototypes[i] = createSplatPrototype(season.Textures[i]);
            }
            return splatPrototypes;
        }
        /// <summary>
        /// Assigns one freshly built prototype array to every chunk, so all chunks switch their
        /// splat textures together.
        /// </summary>
        public void updateSplatPrototypes(VisualSetup season)
        {
            SplatPrototype[] splatPrototypes = createSplatPrototypes(season);
            int chunks = mTerrainComponents.GetLength(0);
            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    mTerrainComponents[i,j].terrainData.splatPrototypes = splatPrototypes;
                }
            }
        }
        /// <summary>
        /// Binds each season texture's albedo to its _TransitionSplatN slot on the shared material.
        /// The ids are built on first use, as in setTransitionParameters.
        /// </summary>
        public void setTransitionTextures(VisualSetup season)
        {
            if (ShaderIdTransitionSplats == null)
            {
                ShaderIdTransitionSplats = new int[season.Textures.Length];
                for (int i = 0; i < ShaderIdTransitionSplats.Length; i++)
                {
                    ShaderIdTransitionSplats[i] = Shader.PropertyToID("_TransitionSplat" + i);
                }
            }
            Material material = mTerrainComponents[0, 0].materialTemplate;
            for (int i = 0; i < ShaderIdTransitionSplats.Length; i++)
            {
                material.SetTexture(ShaderIdTransitionSplats[i], (Texture)season.Textures[i].Albedo);
            }
        }
        /// <summary>
        /// Tiling is a single value, used for both axes of the tile size.
        /// </summary>
        private SplatPrototype createSplatPrototype(TextureParameters parameters)
        {
            SplatPrototype splatPrototype = new SplatPrototype();
            splatPrototype.texture = parameters.Albedo;
            splatPrototype.normalMap = parameters.Normal;
            splatPrototype.metallic = parameters.Metallic;
            splatPrototype.tileSize = new Vector2(parameters.Tiling, parameters.Tiling);
            return splatPrototype;
        }

        /// <summary>
        /// Paints terrainTexture into the splat weights over a disc around position, with a ragged
        /// edge. The z distance is multiplied by squash, so squash 2 halves the disc's reach in z.
        /// The square window read with getAlphas covers the radius, a 2 unit fade band and one
        /// spare cell; with radius 5 and 2 unit cells, halfSize is ceil(7 / 2) + 1 = 5 and the
        /// window is 11 cells wide. Weights are only raised, never lowered, and the window is
        /// written back with setAlphas.
        /// </summary>
        public void addCircularFoundations(Vector3 position, float radius, float squash, TerrainTexture terrainTexture)
        {
            int alphamapSize = mParameters.getAlphamapSize();
            float cellSize = mParameters.Main.getTerrainSize().x / alphamapSize;
            float halfCellSize = cellSize * 0.5f;
            Vector2 position2d = new Vector2(position.x, position.z);
            int halfSize = Mathf.CeilToInt((radius + 2.0f) / cellSize) + 1;
            int size = halfSize * 2 + 1;
            Vector2i alphaCell = positionToAlphamapCell(position);
            Vector2i origin = alphaCell - new Vector2i(halfSize, halfSize);
            // Seven texture layers, matching createSplatPrototypes. The array is indexed [z, x,
            // texture], like the splat data.
            float[,,] alphas = new float[size, size, 7];
            getAlphas(origin, alphas);
            RandomGenerator randomGenerator = Singleton<RandomGenerator>.Instance;
            for (int x = -halfSize; x <= halfSize; x++)
            {
                for (int y = -halfSize; y <= halfSize; y++)
                {
                    Vector2i p = alphaCell + new Vector2i(x, y);
                    // Centre of the cell in world x and z. The Vector3 is converted to a Vector2,
                    // which drops its zero third component.
                    Vector2 cellPosition = new Vector3(p.x * cellSize + halfCellSize, p.y * cellSize + halfCellSize);
                    Vector2 d = position2d - cellPosition;
                    d.y *= squash;
                    // f is how far inside the edge the cell lies, jittered by up to one unit
                    // either way so the border is ragged.
                    float f = radius - d.magnitude + randomGenerator.range(-1.0f, 1.0f);
                    if (f > -2.0f)
                    {
                        // Inside the edge the weight is 1. In the fade band it falls linearly from
                        // 1 at f = 0 to 0 at f = -2, so f = -1 gives 0.5.
                        float v = f <= 0.0f ? (2.0f +f) / 2.0f : 1.0f;
                        if (v > 0.0f)
                        {
                            int xx = x + halfSize;
                            int yy = y + halfSize;
                            float a = alphas[yy, xx, (int)terrainTexture];
                            // Only cells where the texture is below the target weight change, so
                            // painting again never thins an existing patch.
                            if (v > a)
                            {
                                // The row index is passed first, matching the [z, x, texture]
                                // layout.
                                addExtraTextureAmount(alphas, yy, xx, terrainTexture, v - a);
                            }
                        }
                    }
                }
            }
            setAlphas(origin, alphas);
        }

        /// <summary>
        /// Raises one texture's weight by extraAmount and takes the same total from the other six
        /// layers in index order, emptying each before moving to the next, so a cell's weights keep
        /// their sum. For example, adding 0.5 where layer 0 holds 0.2 and layer 1 holds 0.6 zeroes
        /// layer 0 and leaves 0.3 in layer 1. If the other layers together hold less than
        /// extraAmount, they all end at zero and the sum grows. The x and y parameters are the
        /// first and second array indices, which callers pass as row then column.
        /// </summary>
        private void addExtraTextureAmount(float[,,] alphas, int x, int y, TerrainTexture terrainTexture, float extraAmount)
        {
            int index = (int)terrainTexture;
            alphas[x, y, index] += extraAmount;
            for (int i = 0; i < 7; i++)
            {
                if (i != index)
                {
                    float value = alphas[x, y, i];
                    if (value >= extraAmount)
                    {
                        alphas[x, y, i] = value - extraAmount;
                        break;
                    }
                    else
                    {
                        alphas[x, y, i] = 0.0f;
                        extraAmount -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes addCircularFoundations by copying the generated splat weights back into every
        /// cell of the same squashed disc plus its 2 unit band, using no random jitter. The window
        /// is sized and placed exactly as in addCircularFoundations.
        /// </summary>
        public void removeCircularFoundations(Vector3 position, float radius, float squash, GeneratedTerrain generatedTerrain)
        {
            int alphamapSize = mParameters.getAlphamapSize();
            float cellSize = mParameters.Main.getTerrainSize().x / alphamapSize;
            float halfCellSize = cellSize * 0.5f;
            Vector2 position2d = new Vector2(position.x, position.z);
            int halfSize = Mathf.CeilToInt((radius + 2.0f) / cellSize) + 1;
            int size = halfSize * 2 + 1;
            Vector2i alphaCell = positionToAlphamapCell(position);
            Vector2i origin = alphaCell - new Vector2i(halfSize, halfSize);
            // The generated alphamap is indexed [x, z] over the whole map, as in initComponent,
            // while the window is indexed [z, x] locally, which is why the indices are swapped
            // below.
            float[,,] generatedAlphas = generatedTerrain.getAlphamap();
            float[,,] alphas = new float[size, size, 7];
            getAlphas(origin, alphas);
            for (int x = -halfSize; x <= halfSize; x++)
            {
                for (int y = -halfSize; y <= halfSize; y++)
                {
                    Vector2i p = alphaCell + new Vector2i(x, y);
                    Vector2 cellPosition = new Vector3(p.x * cellSize + halfCellSize, p.y * cellSize + halfCellSize);
                    Vector2 d = position2d - cellPosition;
                    d.y *= squash;
                    float f = radius - d.magnitude;
                    if (f > -2.0f)
                    {
                        int xx = x + halfSize;
                        int yy = y + halfSize;
                        for (int j = 0; j < 7; j++)
                        {
                            alphas[yy, xx, j] = generatedAlphas[origin.x + xx, origin.y + yy, j];
                        }
                    }
                }
            }
            setAlphas(origin, alphas);
        }

        /// <summary>
        /// Writes a window of splat weights whose first cell is the global alphamap cell at origin.
        /// The window is split at chunk borders into at most four pieces: the part in origin's
        /// chunk, the part in the chunk to its right, the part in the chunk above, and the diagonal
        /// part. This assumes the window is no larger than a chunk, so it crosses at most one
        /// border per axis. For example, with 128 cell chunks, origin (120, 10) and an 11 cell
        /// window, 8 columns go to chunk (0, 0) from column 120 and the last 3 go to chunk (1, 0)
        /// from column 0.
        /// </summary>
        private void setAlphas(Vector2i origin, float[,,] alphas)
        {
            int chunkSize = mParameters.Alphamap.getChunkSize();
            Vector2i size = new Vector2i(alphas.GetLength(1), alphas.GetLength(0));
            int textureCount = alphas.GetLength(2);
            Vector2i chunk = origin / chunkSize;
            // chunkEnd is the chunk holding the first cell past the window's end on each axis.
            Vector2i chunkEnd = (origin + size) / chunkSize;
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i alphaSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i alphaRemaining = size - alphaSize;
            // Chunks do not share splat cells, so the two columns on either side of a vertical
            // chunk border are set to their average before splitting, which lets the textures meet
            // without a hard step. The check alphaSize.x < size.x keeps column alphaSize.x inside
            // the window.
            if (chunkEnd.x > chunk.x && alphaSize.x < size.x)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int t = 0; t < textureCount; t++)
                    {
                        float avg = (alphas[y, alphaSize.x, t] + alphas[y, alphaSize.x - 1, t]) * 0.5f;
                        alphas[y, alphaSize.x, t] = avg;
                        alphas[y, alphaSize.x - 1, t] = avg;
                    }
                }
            }
            // Applies the same averaging to the two rows on either side of a horizontal chunk
            // border.
            if (chunkEnd.y > chunk.y && alphaSize.y < size.y)
            {
                for (int x = 0; x < size.x; x++)
                {
                    for (int t = 0; t < textureCount; t++)
                    {
                        float avg = (alphas[alphaSize.y, x, t] + alphas[alphaSize.y - 1, x, t]) * 0.5f;
                        alphas[alphaSize.y, x, t] = avg;
                        alphas[alphaSize.y - 1, x, t] = avg;
                    }
                }
            }
            // SetAlphamaps takes a [z, x, texture] array and a start of (x, z) within the chunk.
            float[,,] alphaChunk = new float[alphaSize.y, alphaSize.x, textureCount];
            copyAlphas(alphas, alphaChunk, Constants.Vector2iZero, Constants.Vector2iZero, alphaSize);
            mTerrainComponents[chunk.x, chunk.y].terrainData.SetAlphamaps(chunkOffset.x, chunkOffset.y, alphaChunk);
            // The piece right of the border starts at column 0 of the next chunk, on the same rows
            // as the main piece.
            if (chunkEnd.x > chunk.x)
            {
                float[,,] alphaHorizontalChunk = new float[alphaSize.y, alphaRemaining.x, textureCount];
                copyAlphas(alphas, alphaHorizontalChunk, new Vector2i(alphaSize.x, 0), Constants.Vector2iZero, new Vector2i(alphaRemaining.x, alphaSize.y));
                mTerrainComponents[chunkEnd.x, chunk.y].terrainData.SetAlphamaps(0, chunkOffset.y % chunkSize, alphaHorizontalChunk);
            }
            // The piece above the border starts at row 0 of the next chunk, on the same columns as
            // the main piece.
            if (chunkEnd.y > chunk.y)
            {
                float[,,] alphaVerticalChunk = new float[alphaRemaining.y, alphaSize.x, textureCount];
                copyAlphas(alphas, alphaVerticalChunk, new Vector2i(0, alphaSize.y), Constants.Vector2iZero, new Vector2i(alphaSize.x, alphaRemaining.y));
                mTerrainComponents[chunk.x, chunkEnd.y].terrainData.SetAlphamaps(chunkOffset.x % chunkSize, 0, alphaVerticalChunk);
            }
            // The corner piece goes to the diagonal chunk at its (0, 0) only when both borders are
            // crossed.
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                float[,,] alphaDiagonalChunk = new float[alphaRemaining.y, alphaRemaining.x, textureCount];
                copyAlphas(alphas, alphaDiagonalChunk, alphaSize, Constants.Vector2iZero, alphaRemaining);
                mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.SetAlphamaps(0, 0, alphaDiagonalChunk);
            }
        }

        /// <summary>
        /// Reads a window of splat weights starting at global cell origin into alphas. It gathers
        /// the same up to four chunk pieces that setAlphas writes, so a window read here and
        /// written back lands on the same cells. Unlike setAlphas, it does no seam averaging.
        /// </summary>
        private void getAlphas(Vector2i origin, float[,,] alphas)
        {
            int chunkSize = mParameters.Alphamap.getChunkSize();
            Vector2i size = new Vector2i(alphas.GetLength(1), alphas.GetLength(0));
            Vector2i chunk = origin / chunkSize;
            Vector2i chunkEnd = (origin + size) / chunkSize;
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i alphaSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i alphaRemaining = size - alphaSize;
            float[,,] alphaChunk = mTerrainComponents[chunk.x, chunk.y].terrainData.GetAlphamaps(chunkOffset.x, chunkOffset.y, alphaSize.x, alphaSize.y);
            copyAlphas(alphaChunk, alphas, Constants.Vector2iZero, Constants.Vector2iZero, alphaSize);
            if (chunkEnd.x > chunk.x)
            {
                float[,,] alphaHorizontalChunk = mTerrainComponents[chunkEnd.x, chunk.y].terrainData.GetAlphamaps(0, chunkOffset.y, alphaRemaining.x, alphaSize.y);
                copyAlphas(alphaHorizontalChunk, alphas, Constants.Vector2iZero, new Vector2i(alphaSize.x, 0), new Vector2i(alphaRemaining.x, alphaSize.y));
            }
            if (chunkEnd.y > chunk.y)
            {
                float[,,] alphaVerticalChunk = mTerrainComponents[chunk.x, chunkEnd.y].terrainData.GetAlphamaps(chunkOffset.x, 0, alphaSize.x, alphaRemaining.y);
                copyAlphas(alphaVerticalChunk, alphas, Constants.Vector2iZero, new Vector2i(0, alphaSize.y), new Vector2i(alphaSize.x, alphaRemaining.y));
            }
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                float[,,] alphaDiagonalChunk = mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.GetAlphamaps(0, 0, alphaRemaining.x, alphaRemaining.y);
                copyAlphas(alphaDiagonalChunk, alphas, Constants.Vector2iZero, alphaSize, alphaRemaining);
            }
        }

        /// <summary>
        /// Copies a copySize rectangle between [z, x, texture] arrays, with offsets and size given
        /// as (x, z). Every texture layer of the source is copied, so the destination needs at
        /// least as many layers.
        /// </summary>
        private void copyAlphas(float[,,] origin, float[,,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            int texturesCount = origin.GetLength(2);
            for (int x = 0; x < copySize.x; x++)
            {
                for (int y = 0; y < copySize.y; y++)
                {
                    for (int t = 0; t < texturesCount; t++)
                    {
                        destination[destinationOffset.y + y, destinationOffset.x + x, t] = origin[originOffset.y + y, originOffset.x + x, t];
                    }
                }
            }
        }

        /// <summary>
        /// Converts world x and z to a global alphamap cell by flooring, clamped to the map. With a
        /// 1024 unit terrain and 512 cells, x = 300.7 gives floor(150.35) = 150.
        /// </summary>
        private Vector2i positionToAlphamapCell(Vector3 position)
        {
            int alphamapSize = mParameters.getAlphamapSize();
            float terrainSize = mParameters.Main.getTerrainSize().x;
            return new Vector2i(
                Mathf.Clamp(Mathf.FloorToInt(alphamapSize * position.x / terrainSize), 0, alphamapSize - 1),
                Mathf.Clamp(Mathf.FloorToInt(alphamapSize * position.z / terrainSize), 0, alphamapSize - 1)
            );
        }

        /// <summary>
        /// Levels the heightmap under the x and z footprint of bounds to a single height. The
        /// window starts at the heightmap sample at or below the footprint's minimum corner and is
        /// two samples larger than the footprint on each axis. With 2 unit cells and x from 10 to
        /// 16, minX is 5 and width is ceil(6 / 2) + 2 = 5, covering samples 5 to 9. Samples outside
        /// the footprint keep the values read by getHeights, so writing the whole window back
        /// leaves them unchanged.
        /// </summary>
        public void flatten(Bounds bounds)
        {
            float heightCellSize = mParameters.getHeightCellSize();
            int minX = Mathf.FloorToInt((bounds.center.x - bounds.extents.x) / heightCellSize);
            int minZ = Mathf.FloorToInt((bounds.center.z - bounds.extents.z) / heightCellSize);
            int width = Mathf.CeilToInt(bounds.extents.x * 2 / heightCellSize) + 2;
            int height = Mathf.CeilToInt(bounds.extents.z * 2 / heightCellSize) + 2;
            float[,] heights = new float[height, width];
            getHeights(new Vector2i(minX, minZ), heights);
            // The default target is the bottom of bounds, divided by the chunk height because
            // heights are stored in the 0..1 range.
            float heightValue = (bounds.center.y - bounds.extents.y) / mParameters.Main.ChunkSize.y;
            RaycastHit hit;
            // If the terrain is found between 10 units above and 10 units below the bounds'
            // centre, the ground height there is used instead, so the flattened area matches the
            // ground at the centre.
            if (Physics.Raycast(bounds.center + Constants.Vector3Up * 10.0f, Constants.Vector3Down, out hit, 20.0f, TerrainConstants.TerrainLayerMask))
            {
                heightValue = hit.point.y / mParameters.Main.ChunkSize.y;
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // The test point takes its y from the bounds' centre, so only the sample's x
                    // and z decide whether it lies inside.
                    bool contains = bounds.Contains(new Vector3((minX + x) * heightCellSize, 0.0f, (minZ + y) * heightCellSize) { y = bounds.center.y});
                    if (contains)
                    {
                        // The window is indexed [z, x], the layout that TerrainData heights use.
                        heights[y, x] = heightValue;
                    }
                }
            }
            setHeights(new Vector2i(minX, minZ), heights);
        }

        /// <summary>
        /// Reads a height window starting at global sample origin from up to four chunks, like
        /// getAlphas. Adjacent chunks share their border sample, so the step between chunks is the
        /// chunk resolution minus one. With 129 samples per chunk, global sample 130 is chunk 1,
        /// offset 2. Each piece stops short of the shared sample, which is read from the next chunk
        /// instead.
        /// </summary>
        private void getHeights(Vector2i origin, float[,] heights)
        {
            int chunkSize = mParameters.Heightmap.getChunkSize() - 1;
            Vector2i size = new Vector2i(heights.GetLength(1), heights.GetLength(0));
            Vector2i chunk = origin / chunkSize;
            Vector2i chunkEnd = (origin + size) / chunkSize;
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i alphaSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i alphaRemaining = size - alphaSize;
            float[,] heightsChunk = mTerrainComponents[chunk.x, chunk.y].terrainData.GetHeights(chunkOffset.x, chunkOffset.y, alphaSize.x, alphaSize.y);
            copyHeights(heightsChunk, heights, Constants.Vector2iZero, Constants.Vector2iZero, alphaSize);
            if (chunkEnd.x > chunk.x)
            {
                float[,] heightsHorizontalChunk = mTerrainComponents[chunkEnd.x, chunk.y].terrainData.GetHeights(0, chunkOffset.y, alphaRemaining.x, alphaSize.y);
                copyHeights(heightsHorizontalChunk, heights, Constants.Vector2iZero, new Vector2i(alphaSize.x, 0), new Vector2i(alphaRemaining.x, alphaSize.y));
            }
            if (chunkEnd.y > chunk.y)
            {
                float[,] heightsVerticalChunk = mTerrainComponents[chunk.x, chunkEnd.y].terrainData.GetHeights(chunkOffset.x, 0, alphaSize.x, alphaRemaining.y);
                copyHeights(heightsVerticalChunk, heights, Constants.Vector2iZero, new Vector2i(0, alphaSize.y), new Vector2i(alphaSize.x, alphaRemaining.y));
            }
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                float[,] heightsDiagonalChunk = mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.GetHeights(0, 0, alphaRemaining.x, alphaRemaining.y);
                copyHeights(heightsDiagonalChunk, heights, Constants.Vector2iZero, alphaSize, alphaRemaining);
            }
        }

        /// <summary>
        /// Writes a height window back to up to four chunks, using (whole heightmap size - 1) /
        /// Chunks as the step between chunks. When the window crosses a border, the piece written
        /// to the first chunk is one sample wider or taller (additional), so the border sample it
        /// shares with its neighbour gets the same value in both chunks. For example, with a step
        /// of 128, origin x 125 and width 6, the first chunk gets window columns 0 to 3 at 125 to
        /// 128 and the next chunk gets columns 3 to 5 at 0 to 2, so column 3 is written to both.
        /// </summary>
        private void setHeights(Vector2i origin, float[,] heights)
        {
            int chunkSize = (mParameters.getHeightmapSize() - 1) / mParameters.Main.Chunks;
            Vector2i size = new Vector2i(heights.GetLength(1), heights.GetLength(0));
            Vector2i chunk = origin / chunkSize;
            Vector2i chunkEnd = (origin + size) / chunkSize;
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i alphaSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i alphaRemaining = size - alphaSize;
            Vector2i additional = alphaSize;
            if (chunkEnd.x > chunk.x && alphaRemaining.x > 0)
            {
                additional.x += 1;
            }
            if (chunkEnd.y > chunk.y && alphaRemaining.y > 0)
            {
                additional.y += 1;
            }
            float[,] heightsChunk = new float[additional.y, additional.x];
            copyHeights(heights, heightsChunk, Constants.Vector2iZero, Constants.Vector2iZero, additional);
            mTerrainComponents[chunk.x, chunk.y].terrainData.SetHeights(chunkOffset.x, chunkOffset.y, heightsChunk);
            if (chunkEnd.x > chunk.x)
            {
                // The right-hand piece also uses additional.y rows, so when the window crosses
                // both borders, the row it shares with the diagonal chunk is written here too.
                float[,] heightsHorizontalChunk = new float[additional.y, alphaRemaining.x];
                copyHeights(heights, heightsHorizontalChunk, new Vector2i(alphaSize.x, 0), Constants.Vector2iZero, new Vector2i(alphaRemaining.x, additional.y));
                mTerrainComponents[chunkEnd.x, chunk.y].terrainData.SetHeights(0, chunkOffset.y % chunkSize, heightsHorizontalChunk);
            }
            if (chunkEnd.y > chunk.y)
            {
                // Likewise, the upper piece uses additional.x columns to cover the column it
                // shares with the diagonal chunk.
                float[,] heightsVerticalChunk = new float[alphaRemaining.y, additional.x];
                copyHeights(heights, heightsVerticalChunk, new Vector2i(0, alphaSize.y), Constants.Vector2iZero, new Vector2i(additional.x, alphaRemaining.y));
                mTerrainComponents[chunk.x, chunkEnd.y].terrainData.SetHeights(chunkOffset.x % chunkSize, 0, heightsVerticalChunk);
            }
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                // The corner piece gets only the remaining samples. Its first sample is the corner
                // shared by all four chunks, which is also written into the other three pieces.
                float[,] heightsDiagonalChunk = new float[alphaRemaining.y, alphaRemaining.x];
                copyHeights(heights, heightsDiagonalChunk, alphaSize, Constants.Vector2iZero, alphaRemaining);
                mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.SetHeights(0, 0, heightsDiagonalChunk);
            }
        }

        /// <summary>
        /// Copies a copySize rectangle between [z, x] height arrays, with offsets and size given as
        /// (x, z).
        /// </summary>
        private void copyHeights(float[,] origin, float[,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            for (int x = 0; x < copySize.x; x++)
            {
                for (int y = 0; y < copySize.y; y++)
                {
                    destination[destinationOffset.y + y, destinationOffset.x + x] = origin[originOffset.y + y, originOffset.x + x];
                }
            }
        }

        /// <summary>
        /// Finds a harvestable detail near the point where ray meets the terrain, within 200 units.
        /// Only layers whose prototype produces resources are checked, in layer order. For each,
        /// the hit cell is tried first and then its 3 by 3 neighbourhood, which may cross into
        /// adjacent chunks. The first cell with a nonzero amount whose ground point can be found
        /// wins, so a lower layer in a neighbouring cell beats a higher layer in the hit cell.
        /// Returns null if the ray misses or nothing is found.
        /// </summary>
        public DetailRef detailCast(Ray ray)
        {
            int layerCount = mParameters.Details.DetailPrototypes.Length;
            if (layerCount > 0)
            {
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 200.0f, TerrainConstants.TerrainLayerMask))
                {
                    Vector2i chunkIndex;
                    Vector2i cellIndex = positionToDetailCell(hit.point, out chunkIndex);
                    for (int l = 0; l < layerCount; l++)
                    {
                        if (mParameters.Details.DetailPrototypes[l].ProducedResources.Length > 0)
                        {
                            DetailRef detailRef = getCellDetailRef(chunkIndex, cellIndex, l);
                            if (detailRef != null)
                            {
                                return detailRef;
                            }
                            // The centre cell comes up again in this loop, but it already returned
                            // null above.
                            for (int x = -1; x <= 1; x++)
                            {
                                for (int y = -1; y <= 1; y++)
                                {
                                    Vector2i c = chunkIndex;
                                    Vector2i o = cellIndex;
                                    if (offsetDetailCoords(ref c, ref o, new Vector2i(x, y)))
                                    {
                                        detailRef = getCellDetailRef(c, o, l);
                                        if (detailRef != null)
                                        {
                                            return detailRef;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a reference to the detail in a chunk cell if its amount is above zero,
        /// positioned on the ground under the cell's centre. The centre is the chunk's origin plus
        /// the cell's offset. A ray cast from 250 units above, straight down over 500 units, finds
        /// the ground; if it misses, null is returned even though the cell holds detail.
        /// </summary>
        private DetailRef getCellDetailRef(Vector2i chunk, Vector2i cell, int layerIndex)
        {
            if (getDetailAmount(chunk, cell, layerIndex) > 0)
            {
                Vector3 terrainSize = mParameters.Main.getTerrainSize();
                // A cell measures the terrain width divided by the whole map's detail resolution,
                // and a chunk measures the terrain width divided by the chunk count.
                float chunkSize = terrainSize.x / mParameters.Main.Chunks;
                float cellSize = terrainSize.x / mParameters.getDetailSize();
                Vector3 position;
                position.x = cellSize * cell.x + cellSize * 0.5f + chunk.x * chunkSize;
                position.y = 0.0f;
                position.z = cellSize * cell.y + cellSize * 0.5f + chunk.y * chunkSize;
                RaycastHit hit;
                if (Physics.Raycast(position + Constants.Vector3Up * 250.0f, Constants.Vector3Down, out hit, 500.0f, TerrainConstants.TerrainLayerMask))
                {
                    return new DetailRef(layerIndex, hit.point, chunk, cell);
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the same layer's details from the cells around detailRef, sorted nearest first.
        /// The search span is radius / cellSize rounded, plus one cell, trimmed to offsets whose
        /// length is below that span; with 2 unit cells and radius 6 it spans 4 cells. detailRef's
        /// own cell is skipped, and cells outside the grid are dropped by offsetDetailCoords. The
        /// list may be empty but is never null, and each candidate cell costs a raycast in
        /// getCellDetailRef.
        /// </summary>
        public List<DetailRef> findSameNearbyDetails(DetailRef detailRef, float radius)
        {
            List<DetailRef> detailRefs = new List<DetailRef>();
            Vector2i chunk = detailRef.getChunkIndex();
            Vector2i cell = detailRef.getCellIndex();
            float cellSize = mParameters.Main.getTerrainSize().x / mParameters.getDetailSize();
            int searchRadius = Mathf.RoundToInt(radius / cellSize) + 1;
            int layerIndex = detailRef.getLayerIndex();
            for (int x = -searchRadius; x <= searchRadius; x++)
            {
                for (int y = -searchRadius; y <= searchRadius; y++)
                {
                    Vector2i c = chunk;
                    Vector2i o = cell;
                    float magnitude = new Vector2i(x, y).magnitude();
                    if (magnitude < searchRadius)
                    {
                        if (offsetDetailCoords(ref c, ref o, new Vector2i(x, y)))
                        {
                            if (o != detailRef.getCellIndex() || c != detailRef.getChunkIndex())
                            {
                                DetailRef otherDetailRef = getCellDetailRef(c, o, layerIndex);
                                if (otherDetailRef != null)
                                {
                                    float distance = (otherDetailRef.getPosition() - detailRef.getPosition()).magnitude;
                                    // order by distance
                                    bool added = false;
                                    // Insertion keeps the list sorted by distance from detailRef's
                                    // position. An equal distance goes after the entries already
                                    // there.
                                    for (int i = 0; i < detailRefs.Count; i++)
                                    {
                                        float existingDistance = (detailRefs[i].getPosition() - detailRef.getPosition()).magnitude;
                                        if(distance < existingDistance)
                                        {
                                            detailRefs.Insert(i, otherDetailRef);
                                            added = true;
                                            break;
                                        }
                                    }
                                    if(!added)
                                    {
                                        detailRefs.Add(otherDetailRef);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return detailRefs;
        }

        /// <summary>
        /// Searches around a reference built at position itself, with no ground raycast, and turns
        /// an empty result into null.
        /// </summary>
        public List<DetailRef> findDetails(Vector3 position, float radius, int layerIndex)
        {
            Vector2i chunk;
            Vector2i cell = positionToDetailCell(position, out chunk);
            DetailRef detailRef = new DetailRef(layerIndex, position, chunk, cell);
            List<DetailRef> existingDetailRefs = findSameNearbyDetails(detailRef, radius);
            if (existingDetailRefs != null && existingDetailRefs.Count > 0)
            {
                return existingDetailRefs;
            }
            return null;
        }

        /// <summary>
        /// Returns the position of the closest detail found, compared by squared distance, or
        /// Vector3.zero when findDetails finds nothing.
        /// </summary>
        public Vector3 findNearestDetail(Vector3 position, float radius, int layerIndex)
        {
            List<DetailRef> detailRefs = findDetails(position, radius, layerIndex);
            float minSqrDistance = Single.MaxValue;
            Vector3 nearestPosition = Vector3.zero;
            for(int i = 0; detailRefs != null && i < detailRefs.Count; i++)
            {
                float sqrDistance = (detailRefs[i].getPosition() - position).sqrMagnitude;
                if (sqrDistance < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    nearestPosition = detailRefs[i].getPosition();
                }
            }
            return nearestPosition;
        }

        /// <summary>
        /// Reads one cell of one detail layer from a chunk. The only element of the 1 by 1 array is
        /// the amount.
        /// </summary>
        private int getDetailAmount(Vector2i chunkIndex, Vector2i cellIndex, int layerIndex)
        {
            int[,] layer = mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.GetDetailLayer(cellIndex.x, cellIndex.y, 1, 1, layerIndex);
            return layer[0, 0];
        }

        /// <summary>
        /// Moves a chunk-local detail cell by offset, carrying it into the neighbouring chunk when
        /// it leaves its own. Each axis is wrapped at most once, so an offset must be smaller than
        /// a chunk's cell count. With 128 cells per chunk, cell (127, 5) moved by (1, 0) becomes
        /// cell (0, 5) of the next chunk in x. Returns false when the result lies outside the grid;
        /// the ref arguments are changed either way.
        /// </summary>
        private bool offsetDetailCoords(ref Vector2i chunkIndex, ref Vector2i cellIndex, Vector2i offset)
        {
            int detailCellCount = mParameters.getDetailSize();
            int chunkCount = mParameters.Main.Chunks;
            int chunkDetailCellCount = detailCellCount / chunkCount;
            cellIndex += offset;
            if (cellIndex.x < 0)
            {
                chunkIndex.x--;
                cellIndex.x += chunkDetailCellCount;
            }
            if (cellIndex.y < 0)
            {
                chunkIndex.y--;
                cellIndex.y += chunkDetailCellCount;
            }
            if (cellIndex.x >= chunkDetailCellCount)
            {
                chunkIndex.x++;
                cellIndex.x -= chunkDetailCellCount;
            }
            if (cellIndex.y >= chunkDetailCellCount)
            {
                chunkIndex.y++;
                cellIndex.y -= chunkDetailCellCount;
            }
            return chunkIndex.x >= 0 && chunkIndex.y >= 0 && chunkIndex.x < chunkCount && chunkIndex.y < chunkCount;
        }

        /// <summary>
        /// Converts world x and z to a chunk index and a cell inside that chunk on the detail grid.
        /// The global cell is truncated and clamped to the map, then split by the number of cells
        /// per chunk. With 1024 cells, a 2048 unit terrain and 4 chunks, x = 700 gives global cell
        /// 350, which is chunk 1, local cell 94.
        /// </summary>
        private Vector2i positionToDetailCell(Vector3 position, out Vector2i chunkIndex)
        {
            int detailCellCount = mParameters.getDetailSize();
            float terrainSize = mParameters.Main.getTerrainSize().x;
            int chunkCount = mParameters.Main.Chunks;
            int chunkDetailCellCount = detailCellCount / chunkCount;
            int globalX = Mathf.Clamp((int)(detailCellCount * position.x / terrainSize), 0, detailCellCount - 1);
            int globalY = Mathf.Clamp((int)(detailCellCount * position.z / terrainSize), 0, detailCellCount - 1);
            Vector2i globalCellIndex = new Vector2i(globalX, globalY);
            chunkIndex = globalCellIndex / chunkDetailCellCount;
            Vector2i cellIndex = globalCellIndex - chunkIndex * chunkDetailCellCount;
            return cellIndex;
        }

        /// <summary>
        /// Returns the chunk under a world position, truncated and clamped to the grid, using the
        /// chunk width for both axes.
        /// </summary>
        private Vector2i positionToChunkIndex(Vector3 position)
        {
            float chunkSize = mParameters.Main.ChunkSize.x;
            int chunkCount = mParameters.Main.Chunks;
            return new Vector2i(Mathf.Clamp((int)(position.x / chunkSize), 0, chunkCount - 1), Mathf.Clamp((int)(position.z / chunkSize), 0, chunkCount - 1));
        }

        /// <summary>
        /// Packs every resource-producing detail layer of every chunk into bytes tagged with its
        /// chunk index and layer index, for saving. applyDetailLayers reverses this. Layers whose
        /// prototypes produce nothing are not saved.
        /// </summary>
        public List<SerializableLayer> getDetailLayers(TerrainParameters parameters)
        {
            int layerCount = parameters.Details.DetailPrototypes.Length;
            int chunkSize = parameters.Details.getChunkSize();
            List<SerializableLayer> serializableLayers = new List<SerializableLayer>();
            int length = mTerrainComponents.GetLength(0);
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    for(int k = 0; k < layerCount; k++)
                    {
                        if (parameters.Details.DetailPrototypes[k].ProducedResources.Length > 0)
                        {
                            // The chunk's own detail resolution is read; the saved layer keeps
                            // the size of the whole map's detail layer, as saves hold it.
                            byte[] bytes = detailLayerToData(parameters, mTerrainComponents[i, j].terrainData.GetDetailLayer(0, 0, chunkSize, chunkSize, k));
                            serializableLayers.Add(new SerializableLayer(bytes, new Vector2i(i, j), k));
                        }
                    }
                }
            }
            return serializableLayers;
        }

        /// <summary>
        /// Packs a chunk's detail layer into a buffer the size of the whole map's detail grid,
        /// filling only its chunkSize by chunkSize corner at a row stride of layerSize; the rest
        /// stays zero. Each amount is cast to byte, which keeps only its low 8 bits.
        /// </summary>
        private byte[] detailLayerToData(TerrainParameters parameters, int[,] layer)
        {
            int layerSize = parameters.getDetailSize();
            int chunkSize = parameters.Details.getChunkSize();
            byte[] data = new byte[layerSize * layerSize];
            for (int x = 0; x < chunkSize; x++)
            {
                for (int y = 0; y < chunkSize; y++)
                {
                    // layer[x, y] reads row x, column y. dataToDetailLayer uses the same indexing,
                    // so the pair round-trips.
                    data[y * layerSize + x] = (byte)layer[x, y];
                }
            }
            return data;
        }

        /// <summary>
        /// Inverse of detailLayerToData. It reads the chunkSize by chunkSize corner back out at the
        /// same stride, taking both sizes from this helper's own parameters.
        /// </summary>
        private int[,] dataToDetailLayer(byte[] data)
        {
            int layerSize = mParameters.getDetailSize();
            int chunkSize = mParameters.Details.getChunkSize();
            int[,] layer = new int[chunkSize, chunkSize];
            for (int x = 0; x < chunkSize; x++)
            {
                for (int y = 0; y < chunkSize; y++)
                {
                    layer[x, y] = data[y * layerSize + x];
                }
            }
            return layer;
        }

        /// <summary>
        /// Writes each saved layer over its whole chunk layer, starting at cell (0, 0). Layers not
        /// in the list keep whatever the chunk already holds.
        /// </summary>
        public void applyDetailLayers(TerrainParameters parameters, List<SerializableLayer> layers)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                SerializableLayer serializableLayer = layers[i];
                Vector2i chunkIndex = serializableLayer.getChunkIndex();
                mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetDetailLayer(0, 0, serializableLayer.getIndex(), dataToDetailLayer(serializableLayer.getData()));
            }
        }

        /// <summary>
        /// Overwrites the amount in the single cell that a DetailRef points at.
        /// </summary>
        public void setDetail(DetailRef detailRef, int value)
        {
            int[,] newValues = new int[1, 1];
            newValues[0, 0] = value;
            mTerrainComponents[detailRef.getChunkIndex().x, detailRef.getChunkIndex().y].terrainData.SetDetailLayer(detailRef.getCellIndex().x, detailRef.getCellIndex().y, detailRef.getLayerIndex(), newValues);
        }

        /// <summary>
        /// Reads the amount in the single cell that a DetailRef points at.
        /// </summary>
        public int getDetail(DetailRef detailRef)
        {
            int[,] layer = mTerrainComponents[detailRef.getChunkIndex().x, detailRef.getChunkIndex().y].terrainData.GetDetailLayer(detailRef.getCellIndex().x, detailRef.getCellIndex().y, 1, 1, detailRef.getLayerIndex());
            return layer[0, 0];
        }

        /// <summary>
        /// Clears, in every detail layer, each detail cell whose centre lies strictly within radius
        /// of position on x and z; there is no fade band. The cell size is the chunk width divided
        /// by the chunk's detail resolution, and the window reaches the radius plus 2 units on each
        /// side. The centre cell is taken from positionToAlphamapCell. Each layer is read with
        /// getDetails, cleared and written back with setDetails.
        /// </summary>
        public void removeDetails(Vector3 position, float radius)
        {
            for (int l = 0; l < mParameters.Details.DetailPrototypes.Length; l++)
            {
                float cellSize = mParameters.Main.ChunkSize.x / mParameters.Details.getChunkSize();
                float halfCellSize = cellSize * 0.5f;
                Vector2 position2d = new Vector2(position.x, position.z);
                int halfSize = Mathf.CeilToInt((radius + 2.0f) / cellSize);
                int size = halfSize * 2 + 1;
                Vector2i alphaCell = positionToAlphamapCell(position);
                Vector2i origin = alphaCell - new Vector2i(halfSize, halfSize);
                int[,] details = new int[size, size];
                getDetails(origin, l, details);
                for (int x = -halfSize; x <= halfSize; x++)
                {
                    for (int y = -halfSize; y <= halfSize; y++)
                    {
                        Vector2i p = alphaCell + new Vector2i(x, y);
                        Vector2 cellPosition = new Vector3(p.x * cellSize + halfCellSize, p.y * cellSize + halfCellSize);
                        float f = radius - (position2d - cellPosition).magnitude;
                        if (f > 0.0f)
                        {
                            details[y + halfSize, x + halfSize] = 0;
                        }
                    }
                }
                setDetails(origin, l, details);
            }
        }

        /// <summary>
        /// Writes a detail window starting at global detail cell origin to up to four chunks. It
        /// splits at chunk borders as setAlphas does, but without seam averaging. The chunk indices
        /// are clamped into 0..Chunks-1 before the pieces are chosen.
        /// </summary>
        private void setDetails(Vector2i origin, int layer, int[,] details)
        {
            int terrainSize = mParameters.Main.Chunks;
            int chunkSize = mParameters.Details.getChunkSize();
            Vector2i size = new Vector2i(details.GetLength(1), details.GetLength(0));
            Vector2i chunk = origin / chunkSize;
            Vector2i chunkEnd = (origin + size) / chunkSize;
            chunk.x = Mathf.Max(chunk.x, 0);
            chunk.y = Mathf.Max(chunk.y, 0);
            chunkEnd.x = Mathf.Min(chunkEnd.x, terrainSize - 1);
            chunkEnd.y = Mathf.Min(chunkEnd.y, terrainSize - 1);
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i detailSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i detailRemaining = size - detailSize;
            int[,] detailChunk = new int[detailSize.y, detailSize.x];
            copyDetails(details, detailChunk, Constants.Vector2iZero, Constants.Vector2iZero, detailSize);
            mTerrainComponents[chunk.x, chunk.y].terrainData.SetDetailLayer(chunkOffset.x, chunkOffset.y, layer, detailChunk);
            if (chunkEnd.x > chunk.x)
            {
                int[,] detailHorizontalChunk = new int[detailSize.y, detailRemaining.x];
                copyDetails(details, detailHorizontalChunk, new Vector2i(detailSize.x, 0), Constants.Vector2iZero, new Vector2i(detailRemaining.x, detailSize.y));
                mTerrainComponents[chunkEnd.x, chunk.y].terrainData.SetDetailLayer(0, chunkOffset.y % chunkSize, layer, detailHorizontalChunk);
            }
            if (chunkEnd.y > chunk.y)
            {
                int[,] detailVerticalChunk = new int[detailRemaining.y, detailSize.x];
                copyDetails(details, detailVerticalChunk, new Vector2i(0, detailSize.y), Constants.Vector2iZero, new Vector2i(detailSize.x, detailRemaining.y));
                mTerrainComponents[chunk.x, chunkEnd.y].terrainData.SetDetailLayer(chunkOffset.x % chunkSize, 0, layer, detailVerticalChunk);
            }
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                int[,] detailDiagonalChunk = new int[detailRemaining.y, detailRemaining.x];
                copyDetails(details, detailDiagonalChunk, detailSize, Constants.Vector2iZero, detailRemaining);
                mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.SetDetailLayer(0, 0, layer, detailDiagonalChunk);
            }
        }

        /// <summary>
        /// Reads a detail window from up to four chunks. It mirrors setDetails, including the
        /// clamping of chunk indices.
        /// </summary>
        private void getDetails(Vector2i origin, int layer, int[,] details)
        {
            int terrainSize = mParameters.Main.Chunks;
            int chunkSize = mParameters.Details.getChunkSize();
            Vector2i size = new Vector2i(details.GetLength(1), details.GetLength(0));
            Vector2i chunk = origin / chunkSize;
            Vector2i chunkEnd = (origin + size) / chunkSize;
            chunk.x = Mathf.Max(chunk.x, 0);
            chunk.y = Mathf.Max(chunk.y, 0);
            chunkEnd.x = Mathf.Min(chunkEnd.x, terrainSize - 1);
            chunkEnd.y = Mathf.Min(chunkEnd.y, terrainSize - 1);
            Vector2i chunkOffset = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i detailSize = new Vector2i(Mathf.Min(size.x, chunkSize - chunkOffset.x), Mathf.Min(size.y, chunkSize - chunkOffset.y));
            Vector2i detailRemaining = size - detailSize;
            int[,] detailChunk = mTerrainComponents[chunk.x, chunk.y].terrainData.GetDetailLayer(chunkOffset.x, chunkOffset.y, detailSize.x, detailSize.y, layer);
            copyDetails(detailChunk, details, Constants.Vector2iZero, Constants.Vector2iZero, detailSize);
            if (chunkEnd.x > chunk.x)
            {
                int[,] detailHorizontalChunk = mTerrainComponents[chunkEnd.x, chunk.y].terrainData.GetDetailLayer(0, chunkOffset.y, detailRemaining.x, detailSize.y, layer);
                copyDetails(detailHorizontalChunk, details, Constants.Vector2iZero, new Vector2i(detailSize.x, 0), new Vector2i(detailRemaining.x, detailSize.y));
            }
            if (chunkEnd.y > chunk.y)
            {
                int[,] detailVerticalChunk = mTerrainComponents[chunk.x, chunkEnd.y].terrainData.GetDetailLayer(chunkOffset.x, 0, detailSize.x, detailRemaining.y, layer);
                copyDetails(detailVerticalChunk, details, Constants.Vector2iZero, new Vector2i(0, detailSize.y), new Vector2i(detailSize.x, detailRemaining.y));
            }
            if (chunkEnd.x > chunk.x && chunkEnd.y > chunk.y)
            {
                int[,] detailDiagonalChunk = mTerrainComponents[chunkEnd.x, chunkEnd.y].terrainData.GetDetailLayer(0, 0, detailRemaining.x, detailRemaining.y, layer);
                copyDetails(detailDiagonalChunk, details, Constants.Vector2iZero, detailSize, detailRemaining);
            }
        }

        /// <summary>
        /// Copies a copySize rectangle between [z, x] detail arrays, with offsets and size given as
        /// (x, z).
        /// </summary>
        private void copyDetails(int[,] origin, int[,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            for (int x = 0; x < copySize.x; x++)
            {
                for (int y = 0; y < copySize.y; y++)
                {
                    destination[destinationOffset.y + y, destinationOffset.x + x] = origin[originOffset.y + y, originOffset.x + x];
                }
            }
        }

        /// <summary>
        /// Reads the instance a TreeRef points at. TreeInstance is a struct, so a caller that
        /// changes it must write it back with SetTreeInstance.
        /// </summary>
        public TreeInstance getTreeInstance(TreeRef treeRef)
        {
            Vector2i chunkIndex = treeRef.getChunkIndex();
            return mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.GetTreeInstance(treeRef.getInstanceIndex());
        }

        /// <summary>
        /// Read, change through TreeUtil, write back. Every tree edit here uses these three steps,
        /// because the returned struct is a separate value.
        /// </summary>
        public void setTreeScale(TreeRef treeRef, float widthScale, float heightScale)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setScale(ref treeInstance, widthScale, heightScale);
            mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Stores an action progress value on the instance with the same read, change and
        /// write-back steps.
        /// </summary>
        public void setTreeActionProgress(TreeRef treeRef, float progress)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setActionProgress(ref treeInstance, progress);
            mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Returns a tree's generated height scale from the onGenerationDone snapshot. A tree added
        /// after the snapshot, with an index at or past its length, counts as 1.
        /// </summary>
        public float getOriginalTreeHeight(TreeRef treeRef)
        {
            Vector2i chunkIndex = treeRef.getChunkIndex();
            if (treeRef.getInstanceIndex() < mOriginalInstances[chunkIndex.x, chunkIndex.y].Length)
            {
                return mOriginalInstances[chunkIndex.x, chunkIndex.y][treeRef.getInstanceIndex()].heightScale;
            }
            return 1;
        }

        /// <summary>
        /// Builds a TreeRef carrying the world position of an existing instance. Returns null when
        /// the chunk is outside the grid or the index is not below the chunk's instance count.
        /// </summary>
        public TreeRef findTree(Vector2i chunkIndex, int instanceIndex)
        {
            if (chunkIndex.x >= 0 && chunkIndex.x < mTerrainComponents.GetLength(0) && chunkIndex.y >= 0 && chunkIndex.y < mTerrainComponents.GetLength(1))
            {
                Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
                if (instanceIndex < terrain.terrainData.treeInstanceCount)
                {
                    TreeInstance treeInstance = terrain.terrainData.GetTreeInstance(instanceIndex);
                    return new TreeRef(treeInstance.prototypeIndex, treeToWorldPosition(treeInstance.position, chunkIndex), chunkIndex, instanceIndex);
                }
            }
            return null;
        }

        public bool treeIsRemoved(TreeRef treeRef)
        {
            return TreeUtil.isRemoved(getTreeInstance(treeRef));
        }

        public bool treeHasResources(TreeRef treeRef)
        {
            return TreeUtil.hasResources(getTreeInstance(treeRef));
        }

        /// <summary>
        /// Fully grown means within 0.01 of the generated height, so an original of 1.2 and a
        /// current 1.195 counts as grown.
        /// </summary>
        public bool treeIsFullyGrown(TreeRef treeRef)
        {
            return getTreeInstance(treeRef).heightScale >= getOriginalTreeHeight(treeRef) - 0.01f;
        }

        public bool treeIsPlanted(TreeRef treeRef)
        {
            return TreeUtil.isPlanted(getTreeInstance(treeRef));
        }

        public float treeActionProgress(TreeRef treeRef)
        {
            return TreeUtil.getActionProgress(getTreeInstance(treeRef));
        }

        /// <summary>
        /// Adds or reuses a tree at a world position. The returned TreeRef keeps the world position
        /// given, not one rebuilt from the stored instance.
        /// </summary>
        public TreeRef addTree(Vector3 worldPosition, int prototypeIndex, float scale, float rotation, bool planted)
        {
            Vector2i chunkIndex;
            Vector3 position = worldToTreePosition(worldPosition, out chunkIndex);
            int instanceIndex = addTree(position, chunkIndex, prototypeIndex, scale, rotation, planted);
            return new TreeRef(prototypeIndex, worldPosition, chunkIndex, instanceIndex);
        }

        /// <summary>
        /// Puts a tree of prototypeIndex at a chunk-normalized position and returns its instance
        /// index. An instance of the same prototype at exactly the same x and z, such as one marked
        /// removed, is reused and restored to scale, so indices and snapshot slots stay stable. A
        /// warning shows if that instance still had a nonzero height. Otherwise a new instance is
        /// appended, with its index taken as the count before adding. Matching uses exact float
        /// equality and ignores y.
        /// </summary>
        public int addTree(Vector3 position, Vector2i chunkIndex, int prototypeIndex, float scale, float rotation, bool planted)
        {
            Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
            TerrainData terrainData = terrain.terrainData;
            int count = terrainData.treeInstanceCount;
            bool found = false;
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                TreeInstance treeInstance = terrainData.GetTreeInstance(i);
                if (treeInstance.prototypeIndex == prototypeIndex && treeInstance.position.x == position.x && treeInstance.position.z == position.z)
                {
                    if(treeInstance.heightScale > 0.0f)
                    {
                        // The warning names the existing tree's model, looked up through the
                        // current TerrainManager.
                        string treeName = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(treeInstance.prototypeIndex).getModel().name;
                        ErrorManager.visualWarning("Adding tree on top of existing tree with scale not zero: prototype: " + treeInstance.prototypeIndex + ", name: " + treeName + ", scale: " + treeInstance.heightScale, 120.0f);
                    }
                    TreeUtil.restore(ref treeInstance, scale);
                    TreeUtil.setPlanted(ref treeInstance, planted);
                    terrainData.SetTreeInstance(i, treeInstance);
                    index = i;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                TreeInstance tree = new TreeInstance();
                TreeUtil.init(ref tree, prototypeIndex, position, scale, rotation);
                TreeUtil.setPlanted(ref tree, planted);
                index = terrain.terrainData.treeInstanceCount;
                terrain.AddTreeInstance(tree);
            }
            return index;
        }

        /// <summary>
        /// Splits a world position into a chunk index and a position normalized within that chunk.
        /// With 256 unit chunks, x = 600 is chunk 2 with local x (600 - 512) / 256 = 0.34375. y is
        /// divided by the chunk height. The chunk index is truncated and not clamped.
        /// </summary>
        private Vector3 worldToTreePosition(Vector3 worldPosition, out Vector2i chunkIndex)
        {
            float chunkSize = mParameters.Main.ChunkSize.x;
            chunkIndex = new Vector2i((int)(worldPosition.x / chunkSize), (int)(worldPosition.z / chunkSize));
            return new Vector3((worldPosition.x - chunkIndex.x * chunkSize) / chunkSize, worldPosition.y / mParameters.Main.ChunkSize.y, (worldPosition.z - chunkIndex.y * chunkSize) / chunkSize);
        }

        /// <summary>
        /// Inverse of worldToTreePosition. It scales the normalized position by the chunk size and
        /// height, then adds the chunk's corner.
        /// </summary>
        private Vector3 treeToWorldPosition(Vector3 treePosition, Vector2i chunkIndex)
        {
            float chunkSize = mParameters.Main.ChunkSize.x;
            Vector3 offset = new Vector3(chunkSize * chunkIndex.x, 0.0f, chunkSize * chunkIndex.y);
            return Vector3.Scale(treePosition, new Vector3(chunkSize, mParameters.Main.ChunkSize.y, chunkSize)) + offset;
        }

        /// <summary>
        /// Brings a removed tree back in its slot. Planted trees return at scale 1. Wild trees
        /// return at their generated widthScale, or at 1 with a warning when the slot lies past the
        /// snapshot.
        /// </summary>
        public void restoreTree(TreeRef treeRef)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int index = treeRef.getInstanceIndex();
            TreeInstance instance = terrainData.GetTreeInstance(index);
            if (TreeUtil.isPlanted(instance))
            {
                TreeUtil.restore(ref instance, 1.0f);
            }
            else
            {
                TreeInstance[] originalInstances = mOriginalInstances[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y];
                if (index < originalInstances.Length)
                {
                    TreeUtil.restore(ref instance, originalInstances[index].widthScale);
                }
                else
                {
                    ErrorManager.visualWarning("Respawning cut tree with no original instance: " + treeRef, 120.0f);
                    TreeUtil.restore(ref instance, 1.0f);
                }
            }
            terrainData.SetTreeInstance(index, instance);
        }

        /// <summary>
        /// Marks the instance as removed through TreeUtil and keeps its slot, so other TreeRefs and
        /// snapshot indices in the chunk stay valid.
        /// </summary>
        public void removeTree(TreeRef treeRef)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int index = treeRef.getInstanceIndex();
            TreeInstance instance = terrainData.GetTreeInstance(index);
            TreeUtil.remove(ref instance);
            terrainData.SetTreeInstance(index, instance);
        }

        /// <summary>
        /// Adds amount to the width scale through TreeUtil and returns the resulting widthScale.
        /// </summary>
        public float growTree(TreeRef treeRef, float amount)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int index = treeRef.getInstanceIndex();
            TreeInstance instance = terrainData.GetTreeInstance(index);
            TreeUtil.setScale(ref instance, instance.widthScale + amount);
            terrainData.SetTreeInstance(index, instance);
            return instance.widthScale;
        }

        /// <summary>
        /// Replaces a cut wild tree with a young prototype at the same spot, height scale and
        /// rotation, using addTree. addTree reuses a slot only if a young tree of that prototype
        /// already sits at that exact position; otherwise it appends one. Throws for planted trees.
        /// </summary>
        public TreeRef respawnCutTree(TreeRef treeRef, int youngPrototypeIndex)
        {
            TreeInstance originalInstance = getTreeInstance(treeRef);
            if (TreeUtil.isPlanted(originalInstance))
            {
                throw new Exception("Trying to respawn planted tree:" + treeRef);
            }
            int index = addTree(originalInstance.position, treeRef.getChunkIndex(), youngPrototypeIndex, originalInstance.heightScale, originalInstance.rotation, false);
            return new TreeRef(youngPrototypeIndex, treeRef.getPosition(), treeRef.getChunkIndex(), index);
        }

        /// <summary>
        /// Changes a tree's prototype. The new tree is added first, using the old tree's position,
        /// scale, rotation and planted state as read before the old instance is marked removed.
        /// </summary>
        public TreeRef swapTree(TreeRef treeRef, int newPrototypeIndex)
        {
            TreeInstance originalInstance = getTreeInstance(treeRef);
            int index = addTree(originalInstance.position, treeRef.getChunkIndex(), newPrototypeIndex, originalInstance.heightScale, originalInstance.rotation, TreeUtil.isPlanted(originalInstance));
            removeTree(treeRef);
            TreeRef newTreeRef = new TreeRef(newPrototypeIndex, treeRef.getPosition(), treeRef.getChunkIndex(), index);
            // The new tree starts without resources.
            setTreeResources(newTreeRef, false);
            return newTreeRef;
        }

        public void setTreeResources(TreeRef treeRef, bool value)
        {
            TreeInstance instance = getTreeInstance(treeRef);
            TreeUtil.setResources(ref instance, value);
            mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), instance);
        }

        /// <summary>
        /// Reapplies saved tree changes after a load; mOriginalInstances must already be set by
        /// onGenerationDone. A saved slot inside the snapshot replaces the current instance, and is
        /// skipped with a warning if its prototype differs. Slots past the snapshot are appended,
        /// which expects them in ascending index order per chunk, as getModifiedTreeInstances
        /// produces them. A mismatch between an index and the current count warns but still
        /// appends.
        /// </summary>
        public void applyModifiedTreeInstances(List<SerializableTreeInstance> savedInstances)
        {
            int instanceCount = savedInstances.Count;
            for (int i = 0; i < instanceCount; i++)
            {
                SerializableTreeInstance serializableTreeInstance = savedInstances[i];
                Vector2i chunkIndex = serializableTreeInstance.getChunkIndex();
                int originalInstanceCount = mOriginalInstances[chunkIndex.x, chunkIndex.y].Length;
                Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
                TerrainData terrainData = terrain.terrainData;
                int instanceIndex = serializableTreeInstance.getIndex();
                if (instanceIndex < originalInstanceCount)
                {
                    TreeInstance originalInstance = terrainData.GetTreeInstance(serializableTreeInstance.getIndex());
                    TreeInstance instance = serializableTreeInstance.createInstance();
                    // The saved instance takes the current position, so a saved position is never
                    // used for a generated slot.
                    instance.position = originalInstance.position;
                    if (instance.prototypeIndex != originalInstance.prototypeIndex)
                    {
                        String report = "Trying to replace tree " + originalInstance.prototypeIndex + ", with tree: " + instance.prototypeIndex + ", instance: " + serializableTreeInstance.getIndex() + "/" + originalInstanceCount + ", chunk: " + chunkIndex;
                        ErrorManager.visualWarning(report, 120.0f);
                    }
                    else
                    {
                        terrainData.SetTreeInstance(serializableTreeInstance.getIndex(), instance);
                    }

                }
                else
                {
                    if (instanceIndex != terrainData.treeInstanceCount)
                    {
                        ErrorManager.visualWarning("Tree instance index: " + instanceIndex + ", doesn't match instance count:  " + terrainData.treeInstanceCount + ", chunk " + chunkIndex + ", original instances: " + originalInstanceCount, 120.0f);
                    }
                    terrain.AddTreeInstance(serializableTreeInstance.createInstance());
                }
            }
        }

        /// <summary>
        /// Lists what saving needs to rebuild the trees: every generated slot that differs from its
        /// snapshot according to SerializableTreeInstance.equals, and every instance appended after
        /// generation, each with its chunk and index. Entries come in chunk order and ascending
        /// index, which is the order applyModifiedTreeInstances relies on when appending.
        /// </summary>
        public List<SerializableTreeInstance> getModifiedTreeInstances()
        {
            List<SerializableTreeInstance> serializableTreeInstances = new List<SerializableTreeInstance>();
            int length = mTerrainComponents.GetLength(0);
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    Terrain terrain = mTerrainComponents[i, j];
                    int orginalInstanceCount = mOriginalInstances[i, j].Length;
                    int currentInstanceCount = terrain.terrainData.treeInstanceCount;
                    for (int k = 0; k < orginalInstanceCount; k++)
                    {
                        TreeInstance instance = terrain.terrainData.GetTreeInstance(k);
                        if (!SerializableTreeInstance.equals(instance, mOriginalInstances[i, j][k]))
                        {
                            serializableTreeInstances.Add(new SerializableTreeInstance(instance, new Vector2i(i, j), k));
                        }
                    }
                    for (int k = orginalInstanceCount; k < currentInstanceCount; k++)
                    {
                        TreeInstance instance = terrain.terrainData.GetTreeInstance(k);
                        serializableTreeInstances.Add(new SerializableTreeInstance(instance, new Vector2i(i, j), k));
                    }
                }
            }
            return serializableTreeInstances;
        }

        /// <summary>
        /// Picks the wild, visible tree nearest along ray. The ray first finds the terrain, and
        /// trees are then searched in the chunks within SelectionDistance of that point. A tree
        /// qualifies when it is not planted, has a height above zero, lies in the playable area, is
        /// within SelectionDistance of the camera on x and z, and is in front of the camera. Each
        /// bounding volume of its model is placed with the tree's position, yaw and scale and
        /// tested against the ray, keeping the closest hit. Returns null if nothing is hit.
        /// </summary>
        public TreeRef treeCast(Ray ray, TreeModelHelper treeModelHelper)
        {
            TreeRef treeRef = null;
            RaycastHit hit;
            bool hited = Physics.Raycast(ray, out hit, Single.PositiveInfinity, TerrainConstants.TerrainLayerMask);
            if (hited)
            {
                OrientedVolume orientedVolume = new OrientedVolume();
                Vector2i min = getChunk(hit.point - new Vector3(SelectionDistance, 0.0f, SelectionDistance));
                Vector2i max = getChunk(hit.point + new Vector3(SelectionDistance, 0.0f, SelectionDistance));
                Transform cameraTransform = TransientSingleton<GameCamera>.CurrentInstance.getTransform();
                float minDistance = Single.MaxValue;
                Vector3 terrainSize = mParameters.Main.ChunkSize;
                for (int x = min.x; x <= max.x; x++)
                {
                    for (int y = min.y; y <= max.y; y++)
                    {
                        TerrainData terrainData = mTerrainComponents[x, y].terrainData;
                        int treeInstanceCount = terrainData.treeInstanceCount;
                        Vector3 offset = new Vector3(terrainSize.x * x, 0.0f, terrainSize.z * y);
                        for (int i = 0; i < treeInstanceCount; i++)
                        {
                            TreeInstance treeInstance = terrainData.GetTreeInstance(i);
                            if (!TreeUtil.isPlanted(treeInstance) && treeInstance.heightScale > 0.0f)
                            {
                                Vector3 position = treeInstance.position;
                                position = Vector3.Scale(position, terrainSize);
                                position += offset;
                                if (isInPlayableArea(position))
                                {
                                    // Distance from the camera is measured on flattened positions,
                                    // and the dot test below drops trees behind the camera.
                                    float sqrDistanceToCamera = (MathUtil.flatten(cameraTransform.position) - MathUtil.flatten(position)).sqrMagnitude;
                                    if (sqrDistanceToCamera < SqrSelectionDistance)
                                    {
                                        float dotProduct = Vector3.Dot(position - cameraTransform.position, cameraTransform.forward);
                                        if (dotProduct > 0.0f)
                                        {
                                            TreeModel treeModel = treeModelHelper.getTreeModel(treeInstance.prototypeIndex);
                                            BoundingVolume[] boundingVolumes = treeModel.getBounds();
                                            // Rotation is stored in radians and converted for
                                            // Euler. Width scale applies to both x and z.
                                            Matrix4x4 matrix = Matrix4x4.TRS(position, Quaternion.Euler(0.0f, treeInstance.rotation * Mathf.Rad2Deg, 0.0f), new Vector3(treeInstance.widthScale, treeInstance.heightScale, treeInstance.widthScale));
                                            for (int j = 0; j < boundingVolumes.Length; j++)
                                            {
                                                orientedVolume.set(matrix, boundingVolumes[j]);
                                                float distance;
                                                if (orientedVolume.intersectsRay(ray, out distance))
                                                {
                                                    if (distance < minDistance)
                                                    {
                                                        treeRef = new TreeRef(treeInstance.prototypeIndex, position, new Vector2i(x, y), i);
                                                        minDistance = distance;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return treeRef;
        }

        /// <summary>
        /// Reports whether bounds touch any tree that cannot simply be cleared, meaning a tree
        /// whose prototype is cut for resources or one that was planted. Only trees with height
        /// above zero, within SelectionDistance of the camera on x and z and in front of it, are
        /// tested, in the chunks within the larger of the bounds' x and z sizes. Each tree counts
        /// as a 1 unit cube at its base.
        /// </summary>
        public bool treeIntersection(Bounds bounds, TreeModelHelper treeModelHelper)
        {
            Transform camera = TransientSingleton<GameCamera>.CurrentInstance.getTransform();
            Vector3 terrainSize = mParameters.Main.getTerrainSize();
            Vector3 position = bounds.center;
            float d = Mathf.Max(bounds.size.x, bounds.size.z);
            Vector2i min = getChunk(position - new Vector3(d, 0.0f, d));
            Vector2i max = getChunk(position + new Vector3(d, 0.0f, d));
            Vector3 treeSize = mParameters.Main.ChunkSize;
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    int count = data.treeInstanceCount;
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        if (instance.heightScale > 0)
                        {
                            Vector3 p = instance.position;
                            p = Vector3.Scale(p, treeSize);
                            p += offset;
                            float sqrDistanceToCamera = (MathUtil.flatten(camera.position) - MathUtil.flatten(p)).sqrMagnitude;
                            if (sqrDistanceToCamera < SqrSelectionDistance)
                            {
                                float dotProduct = Vector3.Dot(p - camera.position, camera.forward);
                                if (dotProduct > 0.0f)
                                {
                                    TreeModel treeModel = treeModelHelper.getTreeModel(instance.prototypeIndex);
                                    TreePrototypeParameters treePrototypeParameters = mParameters.Trees.TreePrototypes[treeModel.getIndex()];
                                    if (!isRemovable(treePrototypeParameters, instance))
                                    {
                                        RaycastHit hit;
                                        // A normalized height of exactly zero is replaced by the
                                        // ground height, found with a downward ray from terrain
                                        // height above the tree. Only the local copies change;
                                        // nothing is written back.
                                        if (instance.position.y == 0.0f)
                                        {
                                            bool hited = Physics.Raycast(new Ray(p + Constants.Vector3Up * terrainSize.y, Constants.Vector3Down), out hit, Single.PositiveInfinity, TerrainConstants.TerrainLayerMask);
                                            if (hited)
                                            {
                                                instance.position = new Vector3(instance.position.x, hit.point.y / terrainSize.y, instance.position.z);
                                                p.y = hit.point.y;
                                            }
                                        }
                                        Bounds treeBounds = new Bounds(p, Constants.Vector3One);
                                        if (bounds.Intersects(treeBounds))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for wild trees whose prototype is not harvested by cutting. removeSmallTrees clears
        /// these trees and treeIntersection ignores them.
        /// </summary>
        private bool isRemovable(TreePrototypeParameters treePrototypeParameters, TreeInstance treeInstance)
        {
            return treePrototypeParameters.GameplayParameters.ProductionMode != ProductionMode.Cutting && !TreeUtil.isPlanted(treeInstance);
        }

        /// <summary>
        /// Returns every visible tree of the listed prototypes whose world position is within
        /// radius of position, measured in 3D including height, from the chunks the radius touches.
        /// The list may be empty.
        /// </summary>
        public List<TreeRef> findNearbyTrees(Vector3 position, float radius, int[] prototypeIndices)
        {
            Vector3 treeSize = mParameters.Main.ChunkSize;
            int chunkCount = mParameters.Main.Chunks;
            Vector2i min = new Vector2i((int)((position.x - radius) / treeSize.x), (int)((position.z - radius) / treeSize.z));
            Vector2i max = new Vector2i((int)((position.x + radius) / treeSize.x), (int)((position.z + radius) / treeSize.z));
            min.x = Mathf.Clamp(min.x, 0, chunkCount - 1);
            min.y = Mathf.Clamp(min.y, 0, chunkCount - 1);
            max.x = Mathf.Clamp(max.x, 0, chunkCount - 1);
            max.y = Mathf.Clamp(max.y, 0, chunkCount - 1);
            float sqrRadius = radius * radius;
            List<TreeRef> treeRefs = new List<TreeRef>();
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    Vector2i objectChunk = new Vector2i(x, y);
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    int count = data.treeInstanceCount;
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        // Array.IndexOf tests membership in the prototype filter, so an empty
                        // filter matches nothing.
                        if (Array.IndexOf(prototypeIndices, instance.prototypeIndex) != -1)
                        {
                            if (instance.heightScale > 0)
                            {
                                Vector3 p = instance.position;
                                p = Vector3.Scale(p, treeSize);
                                p += offset;
                                if ((position - p).sqrMagnitude < sqrRadius)
                                {
                                    treeRefs.Add(new TreeRef(instance.prototypeIndex, p, objectChunk, i));
                                }
                            }
                        }
                    }
                }
            }
            return treeRefs;
        }

        /// <summary>
        /// Marks as removed every visible tree whose x and z lie within radius of position. Height
        /// is ignored because position.y is copied into the tree's point. Slots are kept, as in
        /// removeTree.
        /// </summary>
        public List<TreeRef> removeTrees(Vector3 position, float radius)
        {
            Vector3 treeSize = mParameters.Main.ChunkSize;
            Vector2i min = getChunk(position - new Vector3(radius, 0.0f, radius));
            Vector2i max = getChunk(position + new Vector3(radius, 0.0f, radius));
            float sqrRadius = radius * radius;
            List<TreeRef> treeRefs = new List<TreeRef>();
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    int count = data.treeInstanceCount;
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        if (instance.heightScale > 0)
                        {
                            Vector3 p = instance.position;
                            p = Vector3.Scale(p, treeSize);
                            p += offset;
                            p.y = position.y;
                            if ((position - p).sqrMagnitude < sqrRadius)
                            {
                                TreeUtil.remove(ref instance);
                                data.SetTreeInstance(i, instance);
                            }
                        }
                    }
                }
            }
            return treeRefs;
        }

        /// <summary>
        /// Marks as removed each removable tree (see isRemovable) within radius on x and z, and
        /// reports each one to the TerrainManager with a TreeRef.
        /// </summary>
        public List<TreeRef> removeSmallTrees(Vector3 position, float radius, TreeModelHelper treeModelHelper)
        {
            Vector3 treeSize = mParameters.Main.ChunkSize;
            Vector2i min = getChunk(position - new Vector3(radius, 0.0f, radius));
            Vector2i max = getChunk(position + new Vector3(radius, 0.0f, radius));
            float sqrRadius = radius * radius;
            List<TreeRef> treeRefs = new List<TreeRef>();
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    int count = data.treeInstanceCount;
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        TreeModel treeModel = treeModelHelper.getTreeModel(instance.prototypeIndex);
                        TreePrototypeParameters treePrototypeParameters = mParameters.Trees.TreePrototypes[treeModel.getIndex()];
                        if (isRemovable(treePrototypeParameters, instance))
                        {
                            Vector3 p = instance.position;
                            p = Vector3.Scale(p, treeSize);
                            p += offset;
                            p.y = position.y;
                            if ((position - p).sqrMagnitude < sqrRadius)
                            {
                                TreeUtil.remove(ref instance);
                                data.SetTreeInstance(i, instance);
                                TransientSingleton<TerrainManager>.CurrentInstance.onSmallTreeRemoved(new TreeRef(instance.prototypeIndex, p, new Vector2i(x, y), i));
                            }
                        }
                    }
                }
            }
            return treeRefs;
        }

        /// <summary>
        /// Deletes tree instances outright. Each chunk the radius touches is rebuilt from only the
        /// trees with height above zero that lie farther than radius on x and z. Trees already
        /// marked removed in those chunks are dropped too, and the remaining instances move to
        /// lower indices, unlike removeTree, which keeps slots.
        /// </summary>
        public List<TreeRef> eliminateTreeInstances(Vector3 position, float radius)
        {
            Vector3 treeSize = mParameters.Main.ChunkSize;
            int chunkCount = mParameters.Main.Chunks;
            Vector2i min = new Vector2i((int)((position.x - radius) / treeSize.x), (int)((position.z - radius) / treeSize.z));
            Vector2i max = new Vector2i((int)((position.x + radius) / treeSize.x), (int)((position.z + radius) / treeSize.z));
            min.x = Mathf.Clamp(min.x, 0, chunkCount - 1);
            min.y = Mathf.Clamp(min.y, 0, chunkCount - 1);
            max.x = Mathf.Clamp(max.x, 0, chunkCount - 1);
            max.y = Mathf.Clamp(max.y, 0, chunkCount - 1);
            float sqrRadius = radius * radius;
            List<TreeRef> treeRefs = new List<TreeRef>();
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    TreeInstance[] treeInstances = data.treeInstances;
                    int count = treeInstances.Length;
                    List<TreeInstance> newTreeInstances = new List<TreeInstance>(treeInstances.Length);
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        if (instance.heightScale > 0)
                        {
                            Vector3 p = instance.position;
                            p = Vector3.Scale(p, treeSize);
                            p += offset;
                            p.y = position.y;
                            if ((position - p).sqrMagnitude > sqrRadius)
                            {
                                newTreeInstances.Add(instance);
                            }
                        }
                    }
                    // The filtered array replaces the chunk's instances in one assignment.
                    data.treeInstances = newTreeInstances.ToArray();
                }
            }
            return treeRefs;
        }

        /// <summary>
        /// Returns nearby trees of the listed prototypes, minus planted ones and ones with zero
        /// height. Returns null when findNearbyTrees finds none, but may return an empty list if
        /// every tree is filtered out.
        /// </summary>
        public List<TreeRef> findWildPlantsAndTrees(Vector3 position, float radius, int[] prototypeIndices)
        {
            List<TreeRef> treeRefs = findNearbyTrees(position, radius, prototypeIndices);
            if (treeRefs != null && treeRefs.Count > 0)
            {
                for (int i = 0; i < treeRefs.Count; i++)
                {
                    // i is stepped back after RemoveAt so that the element moved into slot i is
                    // checked too.
                    if (getTreeInstance(treeRefs[i]).heightScale == 0 || treeIsPlanted(treeRefs[i]))
                    {
                        treeRefs.RemoveAt(i);
                        i--;
                    }
                }
                return treeRefs;
            }
            return null;
        }

        /// <summary>
        /// Returns wild trees of cut-for-resources prototypes with height scale above 0.5 that lie
        /// within radius of position in 3D, from the chunks the radius touches.
        /// </summary>
        public List<TreeRef> findCuttableTrees(Vector3 position, float radius, TreeModelHelper treeModelHelper)
        {
            List<TreeRef> treeRefs = new List<TreeRef>(16);
            Vector3 treeSize = mParameters.Main.ChunkSize;
            int chunkCount = mParameters.Main.Chunks;
            Vector2i min = new Vector2i((int)((position.x - radius) / treeSize.x), (int)((position.z - radius) / treeSize.z));
            Vector2i max = new Vector2i((int)((position.x + radius) / treeSize.x), (int)((position.z + radius) / treeSize.z));
            min.x = Mathf.Clamp(min.x, 0, chunkCount - 1);
            min.y = Mathf.Clamp(min.y, 0, chunkCount - 1);
            max.x = Mathf.Clamp(max.x, 0, chunkCount - 1);
            max.y = Mathf.Clamp(max.y, 0, chunkCount - 1);
            float sqrRadius = radius * radius;
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    Vector2i objectChunk = new Vector2i(x, y);
                    TerrainData data = mTerrainComponents[x, y].terrainData;
                    int count = data.treeInstanceCount;
                    Vector3 offset = new Vector3(treeSize.x * x, 0, treeSize.z * y);
                    for (int i = 0; i < count; i++)
                    {
                        TreeInstance instance = data.GetTreeInstance(i);
                        if (!TreeUtil.isPlanted(instance))
                        {
                            TreeModel treeModel = treeModelHelper.getTreeModel(instance.prototypeIndex);
                            TreePrototypeParameters treePrototypeParameters = mParameters.Trees.TreePrototypes[treeModel.getIndex()];
                            if (treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Cutting)
                            {
                                // Trees at half height or lower are not offered for cutting.
                                if (instance.heightScale > 0.5f)
                                {
                                    Vector3 p = instance.position;
                                    p = Vector3.Scale(p, treeSize);
                                    p += offset;
                                    if ((position - p).sqrMagnitude < sqrRadius)
                                    {
                                        treeRefs.Add(new TreeRef(instance.prototypeIndex, p, objectChunk, i));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return treeRefs;
        }

        /// <summary>
        /// Turns tree and detail drawing on for chunks whose centre is within 1000 units of the
        /// camera when in front of it, or within 500 units when behind it, and off for the rest.
        /// The chunk centre is taken at the chunk's base height. A chunk is changed only when its
        /// state flips, and its name then gets a (NoTrees) suffix while drawing is off.
        /// </summary>
        public void updateTerrainOclussion(Vector3 cameraPosition, Vector3 cameraDirection)
        {
            int length = mTerrainComponents.GetLength(0);
            Vector3 offset = mParameters.Main.ChunkSize * 0.5f;
            offset.y = 0.0f;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    Terrain terrain = mTerrainComponents[i, j];
                    Vector3 position = terrain.gameObject.transform.position + offset;
                    Vector3 delta = position - cameraPosition;
                    // Despite its name, the value is a plain distance, compared with
                    // delta.magnitude.
                    float distanceSqrt = Vector3.Dot(position - cameraPosition, cameraDirection) > 0 ? 1000.0f : 500.0f;
                    bool draw = delta.magnitude < distanceSqrt;
                    if (terrain.drawTreesAndFoliage != draw)
                    {
                        terrain.drawTreesAndFoliage = draw;
                        terrain.gameObject.name = "Patch (" + i + ", " + j + (!draw ? ") (NoTrees)" : ")");
                    }
                }
            }
        }

        /// <summary>
        /// Stores the distance for chunks created later and pushes it to the global shader value.
        /// </summary>
        public void setDetailDistance(float detailDistance)
        {
            mDetailDistance = detailDistance;
            Shader.SetGlobalFloat(TerrainShaderIds.DetailDistance, mDetailDistance);
        }

        /// <summary>
        /// Only stored; initComponent reads it for chunks created afterwards.
        /// </summary>
        public void setDetailDensity(float detailDensity)
        {
            mDetailDensity = detailDensity;
        }

        /// <summary>
        /// Returns the chunk under a world position, truncated and clamped to the grid. The tree
        /// searches use it to bound their chunk loops.
        /// </summary>
        private Vector2i getChunk(Vector3 position)
        {
            int chunks = mParameters.Main.Chunks;
            Vector3 chunkSize = mParameters.Main.ChunkSize;
            Vector2i chunk = new Vector2i((int)(position.x / chunkSize.x), (int)(position.z / chunkSize.z));
            chunk.x = Mathf.Clamp(chunk.x, 0, chunks - 1);
            chunk.y = Mathf.Clamp(chunk.y, 0, chunks - 1);
            return chunk;
        }

        /// <summary>
        /// Excludes a 256 unit border on every side. On a 2048 unit terrain, only 256 &lt; x &lt;
        /// 1792, and the same range for z, counts as playable.
        /// </summary>
        public bool isInPlayableArea(Vector3 position)
        {
            float offset = 256.0f;
            Vector3 terrainSize = mParameters.Main.getTerrainSize();
            return position.x > offset && position.x < terrainSize.x - offset && position.z > offset && position.z < terrainSize.z - offset;
        }
    }
}
