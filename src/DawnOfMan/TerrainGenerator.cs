/*
 * Builds every data set for one terrain from noise and parameters. A single heightmap is changed
 * in place through a fixed chain of stages: shift, distance offset, optional squash, river carving
 * and optional smoothing. Trees, a seven-layer alphamap and one detail layer per prototype are
 * then derived from the final heights. A WaterData grid is shared across the stages: the river
 * generator and tree placement raise its humidity, and the alphamap and detail layers read it, so
 * trees must be placed before those two are built. mProgress is raised after each stage so a
 * caller can poll getProgress.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;


namespace DawnOfMan
{
    public class TerrainGenerator
    {
        /// <summary>
        /// Fraction of generation done, from 0 to 1; it is written only by generate and read by
        /// getProgress.
        /// </summary>
        private float mProgress = 0;


        public TerrainGenerator()
        {}


        /// <summary>
        /// Runs the stages in order on one heightmap array, timing each stage, and returns all
        /// results bundled with the river's border texture and banks.
        /// </summary>
        public GeneratedTerrain generate(HeightmapGenerator heightmapGenerator, TerrainParameters parameters, EnvironmentDefinition environment,
                                         ScenarioLocation location, RandomGenerator random)
        {
            var timer = new PerformanceTimer();
            var heightmapParams = parameters.Heightmap;
            int heightmapSize = parameters.getHeightmapSize();
            // Square grid matching the heightmap, shared by the river, tree, alphamap and detail
            // stages.
            var waterDataMap = new WaterData[heightmapSize, heightmapSize];


            timer.start();
            var heightmap = heightmapGenerator.generate(heightmapSize, environment.NoiseAmplitudes, random);
            mProgress = 0.1f;
            // Taken from the raw noise before any shaping, so later shifts and offsets do not
            // change it; createTrees reads it as a density field.
            var normalizedHeightmap = normalizeHeightmap(heightmap);
            timer.log("Generating Heights");
            mProgress = 0.2f;


            timer.start();
            // Moves the lowest sample to 0.1. Later code subtracts 0.1 again to get heights
            // relative to this base, so the two values must change together.
            shiftHeights(heightmap, 0.1f);
            timer.log("Shifting Heights");
            mProgress = 0.3f;


            timer.start();
            // Adds height that grows with distance from the map centre; a negative offset lowers
            // the edges instead.
            applyDistanceOffset(heightmap, environment.DistanceHeightOffset);
            timer.log("Applying distance offset");
            mProgress = 0.4f;


            timer.start();
            if (heightmapParams.SquashHeights)
            {
                // SquashOffset is in world units and heights are in chunk-height units, so it is
                // divided by ChunkSize.y. For example, an offset of 4 with a chunk height of 40
                // gives 0.1.
                squashLowheights(heightmap, heightmapParams.SquashFactor, heightmapParams.SquashOffset / parameters.Main.ChunkSize.y);
            }
            timer.log("Squashing Heights");
            mProgress = 0.5f;


            timer.start();
            var riverGenerator = new RiverGenerator();
            // Writes into both heightmap and waterDataMap. It runs before smoothing, so carved
            // channels are smoothed too, and before trees, so its humidity is seen there.
            riverGenerator.generate(parameters, environment, location, heightmap, waterDataMap, random);
            timer.log("Adding river");
            mProgress = 0.5f;


            timer.start();
            if (heightmapParams.Smooth)
            {
                smoothHeights(heightmap);
            }
            timer.log("Smoothing Heights");
            mProgress = 0.7f;


            timer.start();
            // Also paints humidity around each placed tree. Because of that, the alphamap and
            // detail layers built afterwards see damper ground near trees.
            var trees = createTrees(parameters, environment, heightmap, normalizedHeightmap, waterDataMap, random);
            timer.log("Generating " + trees.Length + " trees");
            mProgress = 0.8f;


            timer.start();
            var alphamap = createAlphamap(heightmap, waterDataMap, parameters);
            timer.log("Generating Alphamap");
            mProgress = 0.9f;


            timer.start();
            int numDetailLayers = parameters.Details.DetailPrototypes.Length;
            // One density grid per detail prototype, in prototype order.
            var details = new int[numDetailLayers][,];
            for (int i = 0; i < numDetailLayers; i++)
            {
                details[i] = createDetailLayer(parameters, heightmap, waterDataMap, i);
            }
            timer.log("Generating " + numDetailLayers + " detail layers");
            mProgress = 1;


            return new GeneratedTerrain(parameters, heightmap, alphamap, trees, details, waterDataMap,
                                        riverGenerator.getBorderDirectionTexture(), riverGenerator.getBanks());
        }


        /// <summary>
        /// Finds the min and max over interior cells only, then maps them to 0..1, so border rows
        /// and columns stay at the default 0. For example, with min 2 and max 6, a height of 3
        /// becomes 0.25.
        /// </summary>
        private float[,] normalizeHeightmap(float[,] heightmap)
        {
            float min = float.MaxValue;
            float max = float.MinValue;
            int length = heightmap.GetLength(0);
            for (int i = 1; i < length - 1; i++)
            {
                for (int j = 1; j < length - 1; j++)
                {
                    var height = heightmap[i, j];
                    if (height < min)
                        min = height;
                    if (height > max)
                        max = height;
                }
            }


            float factor = 1.0f / (max - min);
            var normalized = new float[length, length];
            for (int i = 1; i < length - 1; i++)
            {
                for (int j = 1; j < length - 1; j++)
                {
                    normalized[i, j] = (heightmap[i, j] - min) * factor;
                }
            }
            return normalized;
        }


        /// <summary>
        /// Applies a 3x3 binomial kernel (1-2-1 weights summing to 16/16) to interior cells.
        /// Because it works in place, the neighbours at x-1 and z-1 have already been smoothed when
        /// a cell is computed. Border cells are left unchanged.
        /// </summary>
        private void smoothHeights(float[,] heightmap)
        {
            int size = heightmap.GetLength(0);
            for (int x = 1; x < size - 1; x++)
            {
                for (int z = 1; z < size - 1; z++)
                {
                    heightmap[x, z] = heightmap[x + 1, z - 1] * 1f/16f +
                                      heightmap[x + 1, z + 1] * 1f/16f +
                                      heightmap[x - 1, z - 1] * 1f/16f +
                                      heightmap[x - 1, z + 1] * 1f/16f +
                                      heightmap[x + 1, z    ] * 2f/16f +
                                      heightmap[x    , z - 1] * 2f/16f +
                                      heightmap[x    , z + 1] * 2f/16f +
                                      heightmap[x - 1, z    ] * 2f/16f +
                                      heightmap[x    , z    ] * 4f/16f;
                }
            }
        }


        /// <summary>
        /// Maps each index to roughly -1..1 and takes the radial distance d from the centre. The
        /// offset factor is max(2d-1, 0): zero within half the half-width, about 1 at the middle of
        /// an edge, and about 1.83 at a corner.
        /// </summary>
        private void applyDistanceOffset(float[,] heightmap, float distanceHeightOffset)
        {
            int size = heightmap.GetLength(0);
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    float normalizedX = ((float)x) / size * 2f - 1f;
                    float normalizedZ = ((float)z) / size * 2f - 1f;


                    float distance = Mathf.Sqrt(normalizedX * normalizedX + normalizedZ * normalizedZ);
                    distance = Mathf.Max(distance * 2f - 1f, 0);


                    heightmap[x, z] += distance * distanceHeightOffset;
                }
            }
        }


        /// <summary>
        /// Adds the same amount to every cell so the minimum lands on desiredMinHeight. For
        /// example, a minimum of -0.3 and a target of 0.1 give a shift of 0.4.
        /// </summary>
        private void shiftHeights(float[,] heightmap, float desiredMinHeight)
        {
            float currentMinHeight = calculateMinHeight(heightmap);
            float shift = desiredMinHeight - currentMinHeight;


            int size = heightmap.GetLength(0);
            Debug.Log("Shifting heightmap, min height: " + currentMinHeight + " -> " + desiredMinHeight);


            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    heightmap[x, z] += shift;
                }
            }
        }


        /// <summary>
        /// Scans the whole array, borders included. It returns float.MaxValue for an empty array.
        /// </summary>
        private float calculateMinHeight(float[,] heightmap)
        {
            float min = float.MaxValue;
            int size = heightmap.GetLength(0);
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    float height = heightmap[x, z];
                    if (height < min)
                        min = height;
                }
            }
            return min;
        }


        /// <summary>
        /// Sets each height to 0.1 + factor * (h - 0.1 - offset)^2. Heights at or below 0.1 +
        /// offset collapse to the 0.1 base, which flattens lowlands. Example: h 0.3, offset 0.05
        /// and factor 4 give 0.15, then 0.6, then 0.36, then 0.09, so the new height is 0.19.
        /// </summary>
        private void squashLowheights(float[,] heightmap, float factor, float offset)
        {
            int size = heightmap.GetLength(0);
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    float value = Mathf.Max(heightmap[x, z] - 0.1f - offset, 0);
                    value *= factor;
                    value *= value;
                    value /= factor;
                    heightmap[x, z] = value + 0.1f;
                }
            }
        }


        /// <summary>
        /// Floors heights below 0.12 to multiples of 1/200 and leaves higher ones as they are. For
        /// example, 0.1037 becomes floor(20.74)/200 = 0.1.
        /// </summary>
        private void quantizeHeights(float[,] heightmap)
        {
            int size = heightmap.GetLength(0);
            int numQuants = 200;
            float maxValue = 0.12f;
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    float value = heightmap[x, z];
                    if (value < maxValue)
                        heightmap[x, z] = Mathf.Floor(numQuants * value) / numQuants;
                }
            }
        }


        /// <summary>
        /// Builds per-cell texture weights over seven layers, of which only 0, 1, 2, 4 and 5 are
        /// written. Layers 3 and 6 stay 0. The written weights always sum to 1: (1-s) + s(1-h)(1-m)
        /// + s(1-h)m + s*h.
        /// </summary>
        private float[,,] createAlphamap(float[,] heightmap, WaterData[,] waterDataMap, TerrainParameters parameters)
        {
            int heightmapSize = parameters.getHeightmapSize();
            int alphamapSize = parameters.getAlphamapSize();
            float minGradient = parameters.Alphamap.SlopeTextureMinGradient;
            float gradientTransition = parameters.Alphamap.SlopeTextureTransition;
            float highHeight = parameters.Alphamap.HighTextureHeight;
            float heightTransition = parameters.Alphamap.HighTextureTransition;
            float chunkHeight = parameters.Main.ChunkSize.y;
            // Ratio of heightmap to alphamap resolution; height and humidity are averaged over the
            // corners of a square this many samples wide.
            int step = heightmapSize / alphamapSize;


            var map = new float[alphamapSize, alphamapSize, 7];
            for (int alphaX = 0; alphaX < alphamapSize; alphaX++)
            {
                for (int alphaZ = 0; alphaZ < alphamapSize; alphaZ++)
                {
                    Vector2i alphaCoords = new Vector2i(alphaX, alphaZ);
                    Vector2i heightCoords = alphaToHeightCoords(alphaCoords, heightmapSize, alphamapSize);
                    float gradient = calculateGradient(heightmap, heightCoords, parameters.Main.getTerrainSize()) * chunkHeight;
                    // Height above the 0.1 base in world units; samples below the base give
                    // negative values.
                    float height = (calculateHeight(heightmap, heightCoords, step) - 0.1f) * chunkHeight;


                    byte humidity = calculateHumidity(waterDataMap, heightCoords, step);


                    // Gives 1 on flat ground and 0 once the gradient reaches min + transition. For
                    // example, min 1, transition 0.5 and gradient 1.25 give 0.5.
                    float slopeTextureFactor = 1 - Mathf.Clamp01((gradient - minGradient) / gradientTransition);
                    float highTextureFactor = Mathf.Clamp01((height - highHeight) / heightTransition);
                    // Below the base, the high-texture weight follows depth instead and reaches 1
                    // at about 3 units down. The slope weight is doubled there, which shrinks
                    // layer 2.
                    if (height < 0)
                    {
                        highTextureFactor = Mathf.Clamp01(-height * 0.333f);
                        slopeTextureFactor = Mathf.Clamp01(slopeTextureFactor * 2);
                    }
                    // Humidity up to 64/255 gives 0 and 255 gives about 1. For example, 128 gives
                    // (0.502 - 0.25) * 1.333, about 0.34.
                    float moistGroundFactor = Mathf.Clamp01((humidity / 255f - 0.25f) * 1.333f);
                    map[alphaX, alphaZ, 2] = 1 - slopeTextureFactor;
                    float groundFactor = slopeTextureFactor * (1 - highTextureFactor);
                    map[alphaX, alphaZ, 0] = groundFactor * (1 - moistGroundFactor);
                    map[alphaX, alphaZ, 1] = groundFactor * moistGroundFactor;
                    float highGroundFactor = slopeTextureFactor * highTextureFactor;
                    // High ground above 10 world units goes to layer 4; lower high-texture weight
                    // goes to layer 5.
                    if (height > 10)
                    {
                        map[alphaX, alphaZ, 4] = highGroundFactor;
                    }
                    else
                    {
                        map[alphaX, alphaZ, 5] = highGroundFactor;
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Multiplies before dividing so integer truncation happens once. For example, 3 * 513 /
        /// 512 gives 3.
        /// </summary>
        private Vector2i alphaToHeightCoords(Vector2i alphaCoords, int heightmapSize, int alphamapSize)
        {
            return new Vector2i(alphaCoords.x * heightmapSize / alphamapSize,
                                alphaCoords.y * heightmapSize / alphamapSize);
        }


        /// <summary>
        /// Maps 0..1 onto 0..size-1 with rounding. For example, 0.5 with size 513 gives 256.
        /// </summary>
        private Vector2i normalizedToHeightCoords(Vector2 normalizedCoords, int heightmapSize)
        {
            return new Vector2i(Mathf.RoundToInt(normalizedCoords.x * (heightmapSize - 1)),
                                Mathf.RoundToInt(normalizedCoords.y * (heightmapSize - 1)));
        }


        /// <summary>
        /// Doubles the height range of a 2x2 block and divides it by the horizontal spacing between
        /// samples; callers multiply by the vertical scale. coords.x+1 and coords.y+1 must be
        /// inside the array. Example: samples 0.10, 0.12, 0.11 and 0.10 with spacing 2 give 0.02.
        /// </summary>
        public static float calculateGradient(float[,] heightmap, Vector2i coords, Vector3 terrainSize)
        {
            float size = terrainSize.x / heightmap.GetLength(0);

            float f1 = heightmap[coords.x    , coords.y    ];
            float f2 = heightmap[coords.x + 1, coords.y    ];
            float f3 = heightmap[coords.x    , coords.y + 1];
            float f4 = heightmap[coords.x + 1, coords.y + 1];


            float min = Mathf.Min(Mathf.Min(Mathf.Min(f1, f2), f3), f4);
            float max = Mathf.Max(Mathf.Max(Mathf.Max(f1, f2), f3), f4);
            return (2 * (max - min) / size);
        }


        /// <summary>
        /// Averages the four corners of a step-wide square; coords plus step must be inside the
        /// array.
        /// </summary>
        private float calculateHeight(float[,] heightmap, Vector2i coords, int step)
        {
            float[] values = new float[4];
            values[0] = heightmap[coords.x, coords.y];
            values[1] = heightmap[coords.x + step, coords.y];
            values[2] = heightmap[coords.x, coords.y + step];
            values[3] = heightmap[coords.x + step, coords.y + step];

            return (values[0] + values[1] + values[2] + values[3]) * 0.25f;
        }


        /// <summary>
        /// Sums in int, so four bytes cannot overflow, and integer division truncates. For example,
        /// 255, 255, 255 and 254 give 1019/4 = 254.
        /// </summary>
        private byte calculateHumidity(WaterData[,] waterDataMap, Vector2i coords, int step)
        {
            byte[] values = new byte[4];
            values[0] = waterDataMap[coords.x, coords.y].getHumidity();
            values[1] = waterDataMap[coords.x + step, coords.y].getHumidity();
            values[2] = waterDataMap[coords.x, coords.y + step].getHumidity();
            values[3] = waterDataMap[coords.x + step, coords.y + step].getHumidity();

            return (byte)((values[0] + values[1] + values[2] + values[3]) / 4);
        }



        /// <summary>
        /// Walks a jittered grid of tiles, skipping the outermost ring. For each tile it collects
        /// prototypes whose rules allow the spot, then gates placement on a density value and
        /// places a clump of one chosen prototype, painting humidity around it.
        /// </summary>
        private TreeInstance[] createTrees(TerrainParameters parameters, EnvironmentDefinition environment, float[,] heightmap,
                                           float[,] normalizedHeightmap, WaterData[,] waterDataMap, RandomGenerator random)
        {
            var treeParams = parameters.Trees;
            List<TreeInstance> trees = new List<TreeInstance>();
            Vector3 terrainSize = parameters.Main.getTerrainSize();
            // Tiles per side. For example, a width of 1024 with a Spread of 8 gives 128.
            int numTiles = (int)(terrainSize.x / treeParams.Spread);
            // Jitter of up to 0.35 of a tile width, in normalized coordinates.
            float minRandomness = 0.35f / numTiles;
            int heightmapSize = heightmap.GetLength(0);
            List<int> index = new List<int>();
            // Looked up once per prototype by name; a null entry keeps the prototype's own
            // altitude range.
            TreeOverridePrototype[] treeOverridePrototype = new TreeOverridePrototype[parameters.Trees.TreePrototypes.Length];
            for (int i = 0; i < treeOverridePrototype.Length; i++)
            {
                treeOverridePrototype[i] = environment.findTreeOverridePrototype(parameters.Trees.TreePrototypes[i].Name);
            }


            // Prototype index placed in each tile, read by the next tiles for patching. Tiles
            // without a tree keep the default 0.
            int[,] lastTreePositions = new int[numTiles, numTiles];


            for (int x = 1; x < numTiles - 1; x++)
            {
                for (int z = 1; z < numTiles - 1; z++)
                {
                    Vector3 position = new Vector3(x / (float)numTiles, 0, z / (float)numTiles)
                                         + random.rangeFlatVector(minRandomness);
                    position = new Vector3(Mathf.Clamp01(position.x), 0, Mathf.Clamp01(position.z));


                    Vector2i heightmapCoords = normalizedToHeightCoords(new Vector2(position.x, position.z), heightmapSize);
                    // Height above the base uses terrainSize.y for scale here, while the alphamap
                    // uses ChunkSize.y.
                    float height = (heightmap[heightmapCoords.x, heightmapCoords.y] - 0.1f) * terrainSize.y;
                    float gradient = calculateGradient(heightmap, heightmapCoords, parameters.Main.getTerrainSize()) * terrainSize.y;


                    // Reused list of the prototype indices allowed at this tile.
                    index.Clear();
                    for (int i = 0; i < treeParams.TreePrototypes.Length; i++)
                    {
                        var treePrototypeParameters = treeParams.TreePrototypes[i];
                        bool isInEnvironment = true;
                        // A null Trees list lets every prototype through.
                        if (environment.Trees != null)
                        {
                            isInEnvironment = System.Array.IndexOf(environment.Trees, treePrototypeParameters.Name) != -1;
                        }


                        if (isInEnvironment && treePrototypeParameters.PlaceInWorld)
                        {
                            var altitudeRange = treePrototypeParameters.AltitudeRange;
                            float minAltitude = altitudeRange.Min;
                            float maxAltitude = altitudeRange.Max;
                            TreeOverridePrototype treeOverride = treeOverridePrototype[i];
                            if (treeOverride != null)
                            {
                                minAltitude = treeOverride.MinAltitude;
                                maxAltitude = treeOverride.MaxAltitude;
                            }


                            // TreesEverywhere skips the altitude, gradient, random-amount and
                            // margin checks.
                            if (environment.TreesEverywhere)
                            {
                                index.Add(i);
                            }
                            else if (height > minAltitude && height < maxAltitude &&
                                     gradient > treePrototypeParameters.GradientRange.Min && gradient < treePrototypeParameters.GradientRange.Max &&
                                     random.range01() < getTreeAmount(treePrototypeParameters, environment))
                            {
                                // Prototypes not allowed in margins must lie inside the playable
                                // area.
                                if (treePrototypeParameters.PlaceInMargins || isInPlayableArea(position, parameters))
                                {
                                    index.Add(i);
                                }
                            }
                        }
                    }


                    if (index.Count > 0)
                    {
                        // Maps p to (p+0.5)*2 mod 1, which repeats twice per axis: 0.1 and 0.6
                        // both give 0.2, and 0 and 1 both give 0. The density field is therefore
                        // read at a different spot from the tree's own.
                        Vector2 modPosition = new Vector2((position.x + 0.5f) * 2 % 1, (position.z + 0.5f) * 2 % 1);
                        Vector2i heightmapModCoords = normalizedToHeightCoords(modPosition, heightmapSize);
                        float randomValue = normalizedHeightmap[heightmapModCoords.x, heightmapModCoords.y];
                        if (environment.TreesEverywhere)
                        {
                            randomValue = 0;
                        }
                        // Amount acts as a threshold on the 0..1 density. With TreesEverywhere the
                        // value is forced to 0, so any positive Amount passes.
                        if (randomValue < treeParams.Amount)
                        {
                            TreeInstance tree = new TreeInstance();
                            // Picks the left or the lower neighbour tile, both of which the loop
                            // order has already visited.
                            int lastTree = random.randomBool() ? lastTreePositions[x - 1, z] : lastTreePositions[x, z - 1];
                            int index_ = index[random.range(0, index.Count)];
                            // Half of the time, a non-harvestable pick is replaced by the
                            // neighbour's prototype if that prototype is also allowed here, so
                            // such species form patches.
                            if (random.randomBool())
                            {
                                if (!isTreeHarvestable(treeParams, index_) && index.Contains(lastTree))
                                {
                                    index_ = lastTree;
                                }
                            }
                            float scaleVariance = treeParams.ScaleVariance;
                            TreePrototypeParameters prototypeParams = treeParams.TreePrototypes[index_];
                            // ClumpSize.Max + 1 is passed as the upper bound.
                            int clumpSize = random.range(prototypeParams.ClumpSize.Min, prototypeParams.ClumpSize.Max + 1);
                            // The first tree sits at the tile position and the others are jittered
                            // around it. TreeInstance is a struct, so each Add stores the values
                            // set just before it.
                            for (int i = 0; i < clumpSize; i++)
                            {
                                Vector3 pos = position;
                                if (i > 0)
                                {
                                    pos = position + random.rangeFlatVector(minRandomness);
                                }
                                TreeUtil.init(ref tree, index_, pos,
                                              random.range(1f - scaleVariance, 1f + scaleVariance),
                                              random.range(0, 2 * Mathf.PI));
                                trees.Add(tree);
                            }
                            lastTreePositions[x, z] = index_;
                            // Raises humidity within 9 heightmap cells of the tile by 16, which
                            // the alphamap and detail stages read later.
                            paintHumidity(waterDataMap, heightmapCoords, 9, 16);
                        }
                    }
                }
            }
            return trees.ToArray();
        }





        /// <summary>
        /// A prototype counts as a resource when its primary or secondary production mode is
        /// Collection or Harvesting; its chance is then scaled by ResourceFactor. For example,
        /// Amount 0.4 with a factor of 0.5 gives 0.2.
        /// </summary>
        private float getTreeAmount(TreePrototypeParameters treePrototypeParameters, EnvironmentDefinition environment)
        {
            if (treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Collection ||
                treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting ||
                treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection ||
                treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting)
            {
                return treePrototypeParameters.Amount * environment.ResourceFactor;
            }
            return treePrototypeParameters.Amount;
        }


        /// <summary>
        /// Uses the same four-way production-mode test as getTreeAmount.
        /// </summary>
        private bool isTreeHarvestable(TreeParameters treeParameters, int index)
        {
            TreePrototypeParameters prototypeParams = treeParameters.TreePrototypes[index];
            return prototypeParams.GameplayParameters.ProductionMode == ProductionMode.Harvesting ||
                   prototypeParams.GameplayParameters.ProductionMode == ProductionMode.Collection ||
                   prototypeParams.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting ||
                   prototypeParams.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection;
        }




        /// <summary>
        /// Builds density for one prototype over the detail grid, leaving a 128-cell margin at 0.
        /// Cells are grouped into squares dist cells wide, and distanceToCenter measures the
        /// distance from the square's centre, scaled so the corners are about 1. Density is 20
        /// where every rule is met and is halved for each rule near its edge.
        /// </summary>
        private int[,] createDetailLayer(TerrainParameters parameters, float[,] heightmap, WaterData[,] waterDataMap, int layerIndex)
        {
            DetailPrototypeParameters prototypeParams = parameters.Details.DetailPrototypes[layerIndex];
            int heightmapSize = parameters.getHeightmapSize();
            int alphamapSize = parameters.getAlphamapSize();
            int detailSize = parameters.getDetailSize();
            float detailHeight = parameters.Main.ChunkSize.y;


            // dist must round to at least 1, since the clump maths divides by it as an integer.
            int dist = Mathf.RoundToInt(prototypeParams.ClumpDistance);
            var layer = new int[detailSize, detailSize];
            // Samples are spaced by the heightmap-to-alphamap ratio, although coordinates come
            // from the detail grid.
            int step = heightmapSize / alphamapSize;


            int outerMargin = Mathf.RoundToInt(128);
            for (int detailX = outerMargin; detailX < detailSize - outerMargin; detailX++)
            {
                for (int detailZ = outerMargin; detailZ < detailSize - outerMargin; detailZ++)
                {
                    Vector2i detailCoords = new Vector2i(detailX, detailZ);
                    Vector2i heightCoords = alphaToHeightCoords(detailCoords, heightmapSize, detailSize);
                    float value = 0;
                    // Integer division snaps each cell to its square. For example, with dist 16,
                    // cell (20,20) has centre (24,24), so the offset of about 5.66 times 2 / 22.56
                    // gives about 0.50.
                    float distanceToCenter = (new Vector2(detailX, detailZ) - new Vector2(detailX / dist * dist + dist / 2, detailZ / dist * dist + dist / 2)).magnitude * 2 / (dist * 1.41f);
                    if (distanceToCenter >= prototypeParams.ClumpRange.Min && distanceToCenter <= prototypeParams.ClumpRange.Max)
                    {
                        var humidity = waterDataMap[heightCoords.x, heightCoords.y].getHumidity() / 255f;
                        if (humidity >= prototypeParams.HumidityRange.Min && humidity <= prototypeParams.HumidityRange.Max)
                        {
                            float height = (calculateHeight(heightmap, heightCoords, step) - 0.1f) * detailHeight;
                            if (height >= prototypeParams.AltitudeRange.Min && height <= prototypeParams.AltitudeRange.Max)
                            {
                                float gradient = calculateGradient(heightmap, heightCoords, parameters.Main.getTerrainSize()) * detailHeight;
                                if (gradient > prototypeParams.GradientRange.Min && gradient < prototypeParams.GradientRange.Max)
                                {
                                    value = 1;
                                    // Each criterion within 0.1 (or 1 for height) of its edge
                                    // halves the value, which softens the borders of patches.
                                    if (distanceToCenter < prototypeParams.ClumpRange.Min + 0.1f || distanceToCenter > prototypeParams.ClumpRange.Max - 0.1f)
                                        value *= 0.5f;
                                    if (humidity < prototypeParams.HumidityRange.Min + 0.1f || humidity > prototypeParams.HumidityRange.Max - 0.1f)
                                        value *= 0.5f;
                                    if (height < prototypeParams.HeightRange.Min + 1 || height > prototypeParams.HeightRange.Max - 1)
                                        value *= 0.5f;
                                    if (gradient < prototypeParams.GradientRange.Min + 0.1f || gradient > prototypeParams.GradientRange.Max - 0.1f)
                                        value *= 0.5f;
                                }
                            }
                        }
                    }
                    // Value 1, 0.5, 0.25, 0.125 or 0.0625 becomes 20, 10, 5, 2 or 1.
                    // Mathf.RoundToInt rounds 2.5 to the even 2. The result is capped at
                    // MaxDensity.
                    layer[detailX, detailZ] = Mathf.Min(Mathf.RoundToInt(value * 20), prototypeParams.MaxDensity);
                }
            }
            return layer;
        }


        /// <summary>
        /// Walks a square window clipped to the grid; the end bounds are exclusive. Cells inside
        /// the radius get the full amount, and cells in a band 0.2 * radius beyond it get a smaller
        /// amount that shrinks with distance. Results are capped at 255 before the byte cast.
        /// </summary>
        private void paintHumidity(WaterData[,] waterDataMap, Vector2i coords, int radius, int amount)
        {
            int size = waterDataMap.GetLength(0);
            float gradientRadius = radius * 0.2f;
            int startX = Mathf.Max(coords.x - radius, 0);
            int endX = Mathf.Min(coords.x + radius, size);
            int startZ = Mathf.Max(coords.y - radius, 0);
            int endZ = Mathf.Min(coords.y + radius, size);


            for (int x = startX; x < endX; x++)
            {
                for (int z = startZ; z < endZ; z++)
                {
                    float distance = (new Vector2i(x, z) - coords).magnitude() - radius;
                    if (distance < 0)
                    {
                        waterDataMap[x, z].setHumidity((byte)Mathf.Min(waterDataMap[x, z].getHumidity() + amount, 255));
                    }
                    else if (distance < gradientRadius)
                    {
                        waterDataMap[x, z].setHumidity((byte)Mathf.Min(waterDataMap[x, z].getHumidity() + amount * (gradientRadius - distance / gradientRadius), 255));
                    }
                }
            }
        }


        public float getProgress()
        {
            return mProgress;
        }


        /// <summary>
        /// The margin is 256 world units expressed as a fraction of the width; for example, a width
        /// of 2048 gives 0.125. Points exactly on the margin count as outside.
        /// </summary>
        private bool isInPlayableArea(Vector3 position, TerrainParameters parameters)
        {
            Vector3 size = parameters.Main.getTerrainSize();
            float margin = 256f / size.x;
            return position.x > margin && position.x < 1f - margin &&
                   position.z > margin && position.z < 1f - margin;
        }
    }
}
