/*
 * Carves rivers and lakes into a normalized heightmap in place, marks wet cells in a water-data
 * grid, and builds a per-cell border texture and bank splines for later use. generate drives
 * everything: river routes are traced and recursively forked, then dug; lakes are placed away from
 * borders, rivers and other lakes. Both write only into a shared offset grid that is min-combined,
 * and one pass then adds it to the heightmap. After that, ford stamps raise river crossings, lake
 * banks are found by walking out to the shore, and the border texture is filled from the final
 * heights. Heights near 0.1 are treated as the water level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;


namespace DawnOfMan
{
    public class RiverGenerator
    {
        /// <summary>
        /// Heightmap passed to generate and edited in place; values are normalized, with 0.1 used
        /// as the water level throughout.
        /// </summary>
        private float[,] mHeightmap;
        /// <summary>
        /// Pending height changes, always zero or negative; every dig keeps the minimum, so
        /// overlapping rivers and lakes take the deepest cut rather than summing.
        /// </summary>
        private float[,] mOffsets;
        /// <summary>
        /// Per-cell humidity and water sound, raised by digging (never lowered) through a max with
        /// the stored values.
        /// </summary>
        private WaterData[,] mWaterDataMap;
        private RandomGenerator mRandom;
        private TerrainParameters mParameters;
        /// <summary>
        /// Ford, lake, bank and river-point lists are filled during generate and never cleared by
        /// this class, so a second call appends to the first call's results.
        /// </summary>
        private List<FordInfo> mFords = new List<FordInfo>();
        private List<LakeInfo> mLakes = new List<LakeInfo>();
        /// <summary>
        /// Per cell: y and z hold a flow or outward direction, w is 0 for river and 1 for lake
        /// cells, and x is overwritten at the end by createBorderTexture with a water-edge blend.
        /// </summary>
        private Vector4[,] mBorderDirectionTexture;
        private List<BankDefinition> mBanks = new List<BankDefinition>();
        /// <summary>
        /// Every route cell of every river, used by lake placement to keep lakes away from rivers.
        /// </summary>
        private List<Vector2i> mRiverPoints = new List<Vector2i>();
        /// <summary>
        /// Stores 1 - t of the closest river centre seen so far per cell, so a later dig overwrites
        /// the border direction only when it passes nearer.
        /// </summary>
        private float[,] mPreviousDistances;
        private int mMaxForks;
        private float mMinFordSpacing;
        private float mMaxFordSpacing;

        private const int DefaultMaxForks = 3;
        /// <summary>
        /// Reused as the number of lake position candidates, the half-extent of the lowest-point
        /// search grid, and the edge margin that ends a river trace.
        /// </summary>
        private const int Step = 10;
        /// <summary>
        /// Used as the extra cell margin between a lake's extent and the heightmap border when lake
        /// centres are drawn.
        /// </summary>
        private const int ForkSteps = 30;
        private const int ForkVariance = 10;

        //Dig values
        private const float WaterTwist = 25.0f;
        /// <summary>
        /// River radii in heightmap cells; forks shrink by 0.8 per level but never go below the
        /// minimum.
        /// </summary>
        private const float RiverMinWidth = 8f;
        private const float RiverMaxWidth = 14f;
        /// <summary>
        /// Scaled per environment into mMinFordSpacing and mMaxFordSpacing; MinFordSpacing is also
        /// the base fork rotation in addRiver.
        /// </summary>
        private const float MinFordSpacing = 40f;
        private const float MaxFordSpacing = 80f;

        /// <summary>
        /// Channel depth before division by ChunkSize.y, which turns it into a normalized height.
        /// </summary>
        private const float Depth = 4f;
        /// <summary>
        /// How far below the water offset ford tops sit, in the same units as Depth.
        /// </summary>
        private const float FordDepth = 0.95f;

        private const int LargeLakeMinSize = 35;
        private const int LargeLakeMaxSize = 85;
        private const int LakeMinSize = 20;
        private const int LakeMaxSize = 40;

        public RiverGenerator() { }

        /// <summary>
        /// The order matters: rivers before lakes so lake scoring sees river points and river
        /// offsets; all digging before applyOffsets; fords after it so they raise the dug channel;
        /// lake banks and the border texture last, because they read the final heights.
        /// </summary>
        public void generate(TerrainParameters parameters, EnvironmentDefinition environment, ScenarioLocation location, float[,] heightmap, WaterData[,] waterDataMap, RandomGenerator random)
        {
            mHeightmap = heightmap;
            int size = mHeightmap.GetLength(0);
            mOffsets = new float[size, size];
            mWaterDataMap = waterDataMap;
            mRandom = random;
            mParameters = parameters;
            // The environment factor stretches or shrinks the random distance along a river
            // between fords.
            mMinFordSpacing = MinFordSpacing * environment.FordDistanceFactor;
            mMaxFordSpacing = MaxFordSpacing * environment.FordDistanceFactor;
            initBorderDirectionTexture(parameters.getHeightmapSize());

            // -1 means no environment override and selects the default of three fork levels.
            mMaxForks = environment.MaxRiverForks == -1 ? DefaultMaxForks : environment.MaxRiverForks;

            if (location.River)
            {
                addRiver();
            }

            int lakesCount = location.Lakes;
            if (lakesCount == -1)
            {
                // Larger maps get extra lakes: a 2049-cell heightmap adds (2048)/1024 = 2 to the
                // random draw.
                lakesCount = random.range(5, 10) + (heightmap.GetLength(0) - 1) / 1024;
            }
            // create a third of the lakes large, the rest smaller.
            int bigLakesToCreate = lakesCount / 3;
            int i = 0;
            for (; i < bigLakesToCreate; i++)
            {
                addLake(random, LargeLakeMinSize, LargeLakeMaxSize);
            }
            int remainingLakes = lakesCount - bigLakesToCreate;
            for (int j = 0; j < remainingLakes; j++)
            {
                addLake(random, LakeMinSize, LakeMaxSize);
            }

            applyOffsets();

            if(location.River)
            {
                // mFords is filled only by river digging, so this loop only has work when a river
                // was made.
                for (i = 0; i < mFords.Count; i++)
                {
                    addFord(mFords[i]);
                }
            }

            for (i = 0; i < mLakes.Count; i++)
            {
                addLakeBanks(mLakes[i]);
            }

            createBorderTexture(heightmap, parameters);
        }

        /// <summary>
        /// Chooses the best of Step random centres by lakeOverallPositionScore, then moves to the
        /// lowest sampled cell nearby before digging, so lakes tend to sit in hollows.
        /// </summary>
        private void addLake(RandomGenerator random, int minSize, int maxSize)
        {
            int size = mHeightmap.GetLength(0);

            int step = ForkSteps; //We put an extra margin between lakes to make sure they don't flood into another
            // Each axis is drawn separately, so lakes are ellipses rather than circles.
            Vector2i lakeSize = new Vector2i(random.range(minSize, maxSize), random.range(minSize, maxSize));
            Vector2i chosenPosition = Constants.Vector2iZero;
            float highScore = float.MinValue;

            for (int i = 0; i < Step; i++)
            {
                // The range keeps the centre at least one lake size plus ForkSteps cells from each
                // edge; with size 1024, lake size 30 and margin 30, each coordinate falls between
                // 60 and 964.
                Vector2i possiblePosition = new Vector2i(random.range(lakeSize.x + step, size - lakeSize.x - step), random.range(lakeSize.y + step, size - lakeSize.y - step));
                
                float score = lakeOverallPositionScore(possiblePosition, lakeSize);

                if (score > highScore)
                {
                    highScore = score;
                    chosenPosition = possiblePosition;
                }
            }

            Vector2i startPosition = chosenPosition;

            //Try to find the lowest point
            float lowestPosition = float.MaxValue;
            // Samples a 21 by 21 grid at 5-cell spacing, up to 50 cells each way; cells on row or
            // column 0 are skipped by the strict bounds test.
            for (int x = -Step; x <= Step; x++)
            {
                for (int y = -Step; y <= Step; y++)
                {
                    Vector2i tempPosition = chosenPosition + new Vector2i(x * 5, y * 5);
                    if (tempPosition.x > 0 && tempPosition.y > 0 && tempPosition.x < mHeightmap.GetLength(0) && tempPosition.y < mHeightmap.GetLength(1))
                    {
                        float height = mHeightmap[tempPosition.x, tempPosition.y];
                        if (height < lowestPosition)
                        {
                            startPosition = tempPosition;
                            lowestPosition = height;
                        }
                    }
                }
            }

            addLake(startPosition, lakeSize, true);

        }

        /// <summary>
        /// Returns the smallest of the distances to the four edges, to every river cell and to
        /// every earlier lake centre; the caller keeps the highest score, which picks the candidate
        /// farthest from all of them. The size argument does not affect the score.
        /// </summary>
        private float lakeOverallPositionScore(Vector2i position, Vector2i size)
        {
            //Start with the distance to the border.
            float minimumDistance = Mathf.Min(Mathf.Min(position.x, position.y), Mathf.Min(mHeightmap.GetLength(0) - position.x, mHeightmap.GetLength(1) - position.y));

            //Check the lowest distance to the rivers
            for(int i = 0; i < mRiverPoints.Count; i++)
            {
                float distance = (mRiverPoints[i] - position).magnitude();
                if(distance < minimumDistance)
                {
                    minimumDistance = distance;
                }
            }
            //Check the lowest distance to the lakes
            for(int i = 0; i < mLakes.Count; i++)
            {
                float distance = (mLakes[i].getPosition() - position).magnitude();
                if(distance < minimumDistance)
                {
                    minimumDistance = distance;
                }
            }

            return minimumDistance;
        }


        /// <summary>
        /// Digs an elliptical basin over a box twice the lake size each way; fishable lakes are
        /// recorded so they later get banks and affect placement of later lakes.
        /// </summary>
        private void addLake(Vector2i position, Vector2i size, bool fishable)
        {
            if (fishable)
            {
                mLakes.Add(new LakeInfo(position, size));
            }

            // Local depth shadows the Depth constant: 4 height units divided by ChunkSize.y gives
            // a normalized depth.
            float Depth = 4.0f / mParameters.Main.ChunkSize.y;

            int x_min = -size.x * 2;
            int x_max = size.x * 2;
            int y_min = -size.y * 2;
            int y_max = size.y * 2;
            int maximumPosition = mHeightmap.GetLength(0);


            for (int x = x_min; x <= x_max; x++)
            {
                for (int y = y_min; y <= y_max; y++)
                {
                    int _x = position.x + x;
                    int _y = position.y + y;
                    if (_x >= 0 && _y >= 0 && _x < maximumPosition && _y < maximumPosition)
                    {
                        float offset = 0f;
                        // Scaling by the lake size makes the ellipse edge sit at distance 1 on
                        // both axes.
                        Vector2 elipsePosition = new Vector2((float)x / (float)size.x, (float)y / (float)size.y);
                        float distance = elipsePosition.magnitude;

                        // Sine and cosine terms wobble the distance by up to 0.2 so shorelines are
                        // not perfect ellipses.
                        distance += Mathf.Sin(x * 0.075f) * 0.1f + Mathf.Cos(y * 0.1f) * 0.1f;

                        // Maps distance 0.75 or less to 0 (full depth) and 1.0 to the rim; beyond
                        // it the basin term is skipped, because getRiverShape would turn back
                        // downward for t above 1.
                        float riverShapeT = Mathf.Max(distance * 4.0f - 3f, 0);
                        if (riverShapeT < 1.0f)
                        {
                            offset += getRiverShape(riverShapeT) * Depth;

                            //Set the positions for the terrain border
                            Vector2 position2i = new Vector2(_x, _y);
                            Vector2 direction = position2i.normalized;
                            mBorderDirectionTexture[_x, _y] = new Color(0, direction.x, direction.y, 1);
                        }

                        // Reaches 1 at distance 0.75 and is 0 inside about 0.42; getRiverShape(0)
                        // is -1, so the full-strength term subtracts everything above 0.1 and
                        // flattens the centre to water level before the basin is cut below it.
                        float smoothCenterT = Mathf.Max(distance * 3.0f - 1.25f, 0);
                        if (smoothCenterT < 1.0f)
                        {
                            offset += getRiverShape(smoothCenterT) * Mathf.Max(mHeightmap[_x, _y] - 0.1f, 0);
                        }

                        mOffsets[_x, _y] = Mathf.Min(mOffsets[_x, _y], offset);

                        // Wet area reaches distance 1.25, where riverShapeT is 2; sound falls
                        // linearly from 1 at the core to 0 there.
                        if (riverShapeT <= 2)
                        {
                            float sound = 1 - riverShapeT * 0.5f;
                            // Humidity keeps the larger of the stored value and sound scaled to
                            // 0..255, so a weaker neighbouring feature never dries a cell.
                            byte humidity = (byte)Mathf.Clamp(Mathf.Max((int)mWaterDataMap[_x, _y].getHumidity(), Mathf.RoundToInt(sound * 255)), 0, 255);
                            float soundIntensity = Mathf.Max(sound, mWaterDataMap[_x, _y].getSoundIntensity());
                            mWaterDataMap[_x, _y] = new WaterData(humidity, WaterSound.Lake, soundIntensity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps outward 5 to 99 cells along direction until the terrain is no lower than 3 height
        /// units below water level; succeeds only if that cell's slope is under 1.5, though the out
        /// position is set whenever a shore cell is reached.
        /// </summary>
        private bool findShore(Vector2i position, Vector2 direction, out Vector2 worldPosition)
        {
            float waterHeightMin = 0.1f - (3.0f / mParameters.Main.ChunkSize.y);
            for (int i = 5; i < 100; i++)
            {
                Vector2 testPosition = new Vector2(position.x, position.y) + direction * i;
                Vector2i testPositionInt = new Vector2i(Mathf.RoundToInt(testPosition.x), Mathf.RoundToInt(testPosition.y));
                float height = mHeightmap[testPositionInt.x, testPositionInt.y];
                if (height >= waterHeightMin)
                {
                    worldPosition = getWorldPosition(testPosition);
                    return calculateGradient(testPositionInt) < 1.5f;
                }
            }
            worldPosition = Vector2.zero;
            return false;
        }

        /// <summary>
        /// Uses the four diagonal neighbours, scaled to world height, and divides their height
        /// range by the world spacing of one cell; heights 10, 10, 11 and 13 with spacing 2 give
        /// 1.5.
        /// </summary>
        private float calculateGradient(Vector2i coords)
        {
            Vector3 terrainSize = mParameters.Main.getTerrainSize();
            float gridSize = terrainSize.x / mHeightmap.GetLength(0);

            float h11 = mHeightmap[coords.x - 1, coords.y - 1] * terrainSize.y;
            float h12 = mHeightmap[coords.x + 1, coords.y - 1] * terrainSize.y;
            float h21 = mHeightmap[coords.x - 1, coords.y + 1] * terrainSize.y;
            float h22 = mHeightmap[coords.x + 1, coords.y + 1] * terrainSize.y;

            float minHeight = Mathf.Min(Mathf.Min(Mathf.Min(h11, h12), h21), h22);
            float maxHeight = Mathf.Max(Mathf.Max(Mathf.Max(h11, h12), h21), h22);

            return (maxHeight - minHeight) / gridSize;
        }

        /// <summary>
        /// Starts one river near the point 30% of the map size from the centre toward the origin
        /// corner, jittered by up to 10% of the size, and traces it both ways from there.
        /// </summary>
        private void addRiver()
        {
            int terrainSize = mParameters.getHeightmapSize();
            int randomRadius = Mathf.RoundToInt(terrainSize * 0.1f);
            int offsetFromCenter = Mathf.RoundToInt(terrainSize * 0.3f);

            Vector2i center = new Vector2i(terrainSize / 2, terrainSize / 2);
            Vector2i cornerPosition = center + new Vector2i(-offsetFromCenter, -offsetFromCenter);
            Vector2i waterStart = new Vector2i(mRandom.range(cornerPosition.x - randomRadius, cornerPosition.x + randomRadius), mRandom.range(cornerPosition.y - randomRadius, cornerPosition.y + randomRadius));

            // Rounds to a step of 7 cells on each axis, so the two arms head diagonally toward and
            // away from the origin corner.
            int stepLength = Mathf.RoundToInt(7.092199f);
            Vector2i riverDirection = new Vector2i(-stepLength, -stepLength);

            // This arm starts at forkDepth equal to mMaxForks and so never forks; only the
            // opposite arm, starting at 0, branches.
            addRiver(waterStart, riverDirection, RiverMaxWidth, mMaxForks);
            addRiver(waterStart, -riverDirection, RiverMaxWidth, 0);
        }

        /// <summary>
        /// Greedy trace: each step tries the current direction and ten rotations of it, picks the
        /// best-scoring cell, and after a random 20 to 40 steps may split into two narrower
        /// sub-rivers. Those are dug before this route, which is dug only when the trace stops at
        /// an edge, after 1000 cells or at a fork.
        /// </summary>
        private void addRiver(Vector2i start, Vector2i riverDirection, float radius, int forkDepth)
        {
            int size = mHeightmap.GetLength(0);

            // Weights progress along the initial direction against height; the 0.3 / size factor
            // keeps that term small next to normalized heights.
            float gradientCoefficient = 0.3f / size;
            int xy_min = LakeMinSize;
            Vector2i currentPosition = start;
            List<Vector2i> route = new List<Vector2i>();

            route.Add(currentPosition);
            // Holds the initial direction for the whole trace, so the dot product with absolute
            // candidate positions rewards moving further that way even after turns.
            Vector2i finalList = riverDirection;
            int branching = mRandom.range(LakeMinSize, LakeMaxSize);



            while (currentPosition.x < size - Step && currentPosition.y < size - Step && currentPosition.x >= 0 && currentPosition.y >= 0 && route.Count < 1000)
            {
                Vector2i[] possibleDirections = getPossibleRiverDirections(riverDirection, Step);
                Vector2i newRiverDirection = riverDirection;
                Vector2i newPosition = currentPosition + riverDirection;
                // Within LakeMinSize cells of an edge the river keeps going straight rather than
                // searching, which pushes it off the map.
                if (currentPosition.x > xy_min && currentPosition.y > xy_min && currentPosition.x < size - xy_min && currentPosition.y < size - xy_min)
                {
                    float highScoreValue = float.MinValue;
                    for (int i = 0; i < possibleDirections.Length; i++)
                    {
                    
                        Vector2i direction = currentPosition + possibleDirections[i];

                        if (direction.x < size && direction.y < size && direction.x >= 0 && direction.y >= 0)
                        {
                            //We add 10 x the offset to avoid crossing into rivers.
                            float score = (Vector2i.Dot(finalList, direction) * gradientCoefficient - mHeightmap[direction.x, direction.y] + mOffsets[direction.x, direction.y] * 10);
                            if (score > highScoreValue)
                            {
                                highScoreValue = score;
                                newRiverDirection = possibleDirections[i];
                                newPosition = direction;
                            }
                        }
                    }
                }
                else
                {
                    newRiverDirection = riverDirection; ;
                    newPosition = currentPosition + riverDirection;
                }
                riverDirection = newRiverDirection;
                route.Add(newPosition);
                currentPosition = newPosition;
                branching--;





                // branching reaches 0 only once; if this depth may not fork, the trace just
                // continues and never tries again.
                if (branching == 0 && forkDepth < mMaxForks)
                {
                    // The base rotation shrinks by 5 per level: 40 at depth 0, so branches turn by
                    // 30 to 50 each way, then 35 at depth 1.
                    float forkDistance = MinFordSpacing - forkDepth * (ForkVariance / 2);
                    Vector2i other1 = Vector2i.Rotate(riverDirection, mRandom.range(forkDistance - ForkVariance, forkDistance + ForkVariance));
                    Vector2i other2 = Vector2i.Rotate(riverDirection, mRandom.range(-forkDistance - ForkVariance, -forkDistance + ForkVariance));

                    // Radius shrinks by 0.8 per fork level, for example 14, 11.2, 8.96, then
                    // clamped to 8.
                    addRiver(currentPosition, other1, Mathf.Max(radius * 0.8f, RiverMinWidth), forkDepth + 1);
                    addRiver(currentPosition, other2, Mathf.Max(radius * 0.8f, RiverMinWidth), forkDepth + 1);
                    // The parent route ends at the fork point; the two branches carry the flow on.
                    break;
                    
                }
            }

            digRiverRoute(route, radius);

            //Add the steps as river points
            mRiverPoints.AddRange(route);
        }

        /// <summary>
        /// Eleven candidates: the base direction plus five rotations each way, up to 25 in either
        /// direction.
        /// </summary>
        Vector2i[] getPossibleRiverDirections(Vector2i baseDirection, int step)
        {
            return new Vector2i[] { baseDirection, Vector2i.Rotate(baseDirection, 1.25f), Vector2i.Rotate(baseDirection, 2.5f), Vector2i.Rotate(baseDirection, 6.25f), Vector2i.Rotate(baseDirection, 12.5f), Vector2i.Rotate(baseDirection, 25.0f),
                Vector2i.Rotate(baseDirection, -1.25f), Vector2i.Rotate(baseDirection, -2.5f), Vector2i.Rotate(baseDirection, -6.25f), Vector2i.Rotate(baseDirection, -12.5f), Vector2i.Rotate(baseDirection, -25.0f) };
        }

        /// <summary>
        /// Collects cells in the middle half of the row-0 and column-0 edges, every Step cells,
        /// whose height is at most 0.11, and picks one at random; with none found it falls back to
        /// the middle of row 0.
        /// </summary>
        Vector2i findRiverStart(float[,] heightmap, int Step, RandomGenerator random)
        {
            List<Vector2i> startPositions = new List<Vector2i>();
            int size = heightmap.GetLength(0);

            for (int i = size / 4; i < size * 3 / 4; i += Step)
            {
                if (heightmap[i, 0] <= 0.11f)
                {
                    startPositions.Add(new Vector2i(i, 0));
                }
            }

            for (int i = size / 4; i < size * 3 / 4; i += Step)
            {
                if (heightmap[0, i] <= 0.11f)
                {
                    startPositions.Add(new Vector2i(0, i));
                }
            }

            if (startPositions.Count == 0)
            {
                return new Vector2i(size / 2, 0);
            }

            return startPositions[random.range(0, startPositions.Count)];
        }

        /// <summary>
        /// Turns the coarse route into about five points per step, smooths them, derives smoothed
        /// per-point directions, digs at every point, drops ford markers at random path intervals
        /// and finally adds bank splines.
        /// </summary>
        private void digRiverRoute(List<Vector2i> route, float radius)
        {
            //Convert the route to float and interpolate values
            List<Vector2> positions = new List<Vector2>();
            for (int i = 0; i < route.Count - 1; i++)
            {
                for (float j = 0; j < 1; j += 0.2f)
                {
                    Vector2 position = Vector3.Lerp(route[i].toFloat(), route[i + 1].toFloat(), j);
                    positions.Add(position);
                }
            }
            positions.Add(route[route.Count - 1].toFloat());
            positions = smoothPositions(positions);

            //Calculate direction
            List<Vector2> directions = new List<Vector2>();
            for (int i = 0; i < positions.Count; i++)
            {
                // Uses the previous point minus the next point, with ends clamped, so each
                // direction is a centred estimate along the route.
                Vector2 direction = (positions[Mathf.Max(i - 1, 0)] - positions[Mathf.Min(i + 1, positions.Count - 1)]).normalized;
                directions.Add(direction);
            }

            directions = smoothDirections(directions);

            //Convert the route to lower values so that dig is smooth.
            float distanceSinceLastFord = mRandom.range(mMinFordSpacing, mMaxFordSpacing);
            float bankDistance = radius * 0.7f;
            for (int i = 0; i < positions.Count; i++)
            {
                digPosition(positions[i], radius, directions[i]);
                if (i > 0)
                {
                    //Calculate if a ford position is close to surface;
                    distanceSinceLastFord -= (positions[i] - positions[i - 1]).magnitude;
                    if (distanceSinceLastFord < 0)
                    {
                        distanceSinceLastFord = mRandom.range(mMinFordSpacing, mMaxFordSpacing);

                        Vector2 fordPosition = positions[i];
                        Vector2 baseDirection = directions[i];
                        // Rotating the flow direction by 90 degrees makes the ford line cross the
                        // river.
                        Vector2 fordDirection = new Vector2(-baseDirection.y, baseDirection.x);
                        mFords.Add(new FordInfo(fordPosition, fordDirection, radius));
                    }
                }
            }

            // Banks skip the first and last five points of the route.
            createShorebanks(positions, 5, positions.Count - 5, bankDistance);


        }

        private bool isInGameArea(Vector2 worldPosition)
        {
            float terrainSize = mParameters.Main.getTerrainSize().x;
            float playableAreaMargin = TerrainConstants.PlayableAreaMargin;
            float playableAreaMax = terrainSize - playableAreaMargin;

            return worldPosition.x > playableAreaMargin
                && worldPosition.x < playableAreaMax
                && worldPosition.y > playableAreaMargin
                && worldPosition.y < playableAreaMax;
        }

        /// <summary>
        /// World-space water plane height: 10% of the chunk height, lowered by the water offset.
        /// </summary>
        private float getWorldWaterHeight()
        {
            return mParameters.Main.ChunkSize.y * 0.1f - TerrainConstants.WaterOffset;
        }

        private Vector2 getWorldPosition(Vector2i cellPosition)
        {
            return getWorldPosition(new Vector2(cellPosition.x, cellPosition.y));
        }

        /// <summary>
        /// Scales cell coordinates by terrain width over heightmap length; with width 2048 and
        /// length 1024, cell (100, 50) becomes (200, 100).
        /// </summary>
        private Vector2 getWorldPosition(Vector2 cellPosition)
        {
            return mParameters.Main.getTerrainSize().x * (new Vector2(cellPosition.x, cellPosition.y) / mHeightmap.GetLength(0));
        }

        /// <summary>
        /// Splits the inclusive index range into sections of about 8 points; each section inside
        /// the playable area gets two Hermite splines, one on each side of the centre line, offset
        /// by riverWidth along the normals at its ends.
        /// </summary>
        private void createShorebanks(List<Vector2> positions, int indexA, int indexB, float riverWidth)
        {
            //We add the final index
            indexB++;

            // For positions 106 long, indexA 5 and indexB 102 give 97 / 8 rounded to 12 sections
            // of about 8.08 points; section 0 spans indices 5 to 12 with a middle index of 8.
            int bankSectionsTotal = Mathf.RoundToInt((indexB - indexA) / 8.0f);
            float step = (float)(indexB - indexA) / bankSectionsTotal;

            for (int i = 0; i < bankSectionsTotal; i++)
            {
                int localA = Mathf.RoundToInt(indexA + i * step);
                int localB = Mathf.RoundToInt(indexA + (i + 1) * step) - 1;
                int medianIndex = (localA + localB) / 2;
                Vector2 worldPositionA = getWorldPosition(positions[localA]);
                Vector2 worldPositionB = getWorldPosition(positions[localB]);
                Vector2 middlePosition = getWorldPosition(positions[medianIndex]);

                if (isInPlayableArea(middlePosition))
                {
                    // Tangents are twice the half-section vectors, so they are about the length of
                    // the section chord.
                    Vector2 tangentA = (middlePosition - worldPositionA) * 2;

                    Vector2 tangentB = (worldPositionB - middlePosition) * 2;

                    Vector2 normalTangentA = tangentA.normalized;
                    Vector2 normalTangentB = tangentB.normalized;
                    Vector2 directionA = new Vector2(-normalTangentA.y, normalTangentA.x);
                    Vector2 directionB = new Vector2(-normalTangentB.y, normalTangentB.x);

                    Vector2 worldPosition1 = worldPositionA - directionA * riverWidth;
                    Vector2 worldPosition2 = worldPositionA + directionA * riverWidth;
                    Vector2 worldPosition3 = worldPositionB - directionB * riverWidth;
                    Vector2 worldPosition4 = worldPositionB + directionB * riverWidth;

                    mBanks.Add(new BankDefinition(createSpline(worldPosition1, worldPosition3, tangentA, tangentB),
                        createSpline(worldPosition2, worldPosition4, tangentA, tangentB),
                        null)); //null for river
                }
            }
        }

        /// <summary>
        /// Lifts 2D points to 3D with the 2D y on the z axis and height set to the water plane, so
        /// the banks lie on the water surface.
        /// </summary>
        private HermiteSpline createSpline(Vector2 worldPosition1, Vector2 worldPosition2, Vector2 tangent1, Vector2 tangent2)
        {
            float waterHeight = getWorldWaterHeight();
            Vector3 tangent1_3D = new Vector3(tangent1.x, 0.0f, tangent1.y);
            Vector3 tangent2_3D = new Vector3(tangent2.x, 0.0f, tangent2.y);

            return new HermiteSpline(new Vector3(worldPosition1.x, waterHeight, worldPosition1.y),
                new Vector3(worldPosition2.x, waterHeight, worldPosition2.y),
                tangent1_3D,
                tangent2_3D);
        }

        /// <summary>
        /// Stamps small raised discs every 2 cells across the river's width along the ford line,
        /// each jittered by up to one cell; for width 14 that is 14 stamps with radii of 2.8 to 4.2
        /// cells.
        /// </summary>
        private void addFord(FordInfo ford)
        {
            float fordWidth = ford.getRadius();
            // Ford top sits WaterOffset + FordDepth height units below the 0.1 level, converted to
            // normalized height by ChunkSize.y.
            float fordHeight = 0.1f - (TerrainConstants.WaterOffset + FordDepth) / mParameters.Main.ChunkSize.y;
            float radius = fordWidth * mRandom.range(0.2f, 0.3f);
            for (float fordOffset = -fordWidth; fordOffset < fordWidth; fordOffset += 2)
            {
                Vector2 finalPosition = ford.getPosition() + ford.getDirection() * fordOffset + new Vector2(mRandom.range(-1.0f, 1.0f), mRandom.range(-1.0f, 1.0f));
                raisePosition(finalPosition, radius, fordHeight);
            }
        }

        /// <summary>
        /// Splits the lake rim into (width + height) / 7 sections; for each, three rays start on a
        /// small inner ellipse, at the section angle and 0.45 of a section either side, and walk
        /// out to the shore. A bank is added only when all three shores are found and the middle
        /// point is in the playable area.
        /// </summary>
        private void addLakeBanks(LakeInfo lakeInfo)
        {
            // Lake sizes are at least 20 per axis, so there are at least 5 sections; 40 + 30 gives
            // 10 sections of 36 degrees.
            int bankSections = (lakeInfo.getSize().x + lakeInfo.getSize().y) / 7;
            float stepAngle = (2 * Mathf.PI) / bankSections;
            for (int i = 1; i <= bankSections; i++)
            {
                float lastAngle = i * 2 * Mathf.PI / bankSections;
                float tA = lastAngle - (stepAngle * (0.45f));
                float tB = lastAngle;
                float tC = lastAngle + (stepAngle * (0.45f));


                Vector2 directionA = new Vector2(Mathf.Cos(tA), Mathf.Sin(tA));
                Vector2 directionB = new Vector2(Mathf.Cos(tB), Mathf.Sin(tB));
                Vector2 directionC = new Vector2(Mathf.Cos(tC), Mathf.Sin(tC));


                Vector2i pointA = getEllipsePoint(lakeInfo, tA, 0.3f);
                Vector2i pointB = getEllipsePoint(lakeInfo, tB, 0.3f);
                Vector2i pointC = getEllipsePoint(lakeInfo, tC, 0.3f);

                //Is the middle point in the playable area?
                if (isInPlayableArea(getWorldPosition(pointB)))
                {
                    Vector2 shoreA;
                    Vector2 shoreB;
                    Vector2 shoreC;

                    bool foundShoreA = findShore(pointA, directionA, out shoreA);
                    bool foundShoreB = findShore(pointB, directionB, out shoreB);
                    bool foundShoreC = findShore(pointC, directionC, out shoreC);

                    if (foundShoreA)
                    {
                        if (foundShoreB)
                        {
                            if (foundShoreC)
                            {
                                Vector2 tangentA = (shoreB - shoreA) * 2;
                                Vector2 tangentB = (shoreC - shoreB) * 2;
                                Vector2 externalBank1 = (getWorldPosition(pointA) - shoreA).normalized;
                                // These directions point from each shore point back toward its
                                // start point inside the lake, so the second spline is pushed 10
                                // world units in that direction.
                                Vector2 externalBank2 = (getWorldPosition(pointC) - shoreC).normalized;

                                // The Vector2 to Vector3 cast gives (x, y, 0), holding the lake
                                // centre in world units.
                                Vector3 fishablePosition = (Vector3)getWorldPosition(lakeInfo.getPosition());
                                mBanks.Add(new BankDefinition(createSpline(shoreA, shoreC, tangentA, tangentB),
                                    createSpline(shoreA + externalBank1 * 10, shoreC + externalBank2 * 10, tangentA, tangentB),
                                    fishablePosition));
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The radius scales the lake half-sizes, so 0.3 puts the point 30% of the way out along
        /// each axis.
        /// </summary>
        private Vector2i getEllipsePoint(LakeInfo lakeInfo, float angle, float radius)
        {
            Vector2i size = lakeInfo.getSize();
            Vector2i position = lakeInfo.getPosition();
            position.x += Mathf.RoundToInt(radius * size.x * Mathf.Cos(angle));
            position.y += Mathf.RoundToInt(radius * size.y * Mathf.Sin(angle));

            return position;
        }

        /// <summary>
        /// 1-2-4-2-1 weighted average (weights sum to 1) with clamped indices, so end points pull
        /// toward themselves instead of reading outside the list.
        /// </summary>
        private List<Vector2> smoothPositions(List<Vector2> positions)
        {
            List<Vector2> newPositions = new List<Vector2>();
            for (int i = 0; i < positions.Count; i++)
            {
                newPositions.Add(positions[Mathf.Max(i - 2, 0)] * 0.1f +
                    positions[Mathf.Max(i - 1, 0)] * 0.2f +
                    positions[i] * 0.4f +
                    positions[Mathf.Min(i + 1, positions.Count - 1)] * 0.2f +
                    positions[Mathf.Min(i + 2, positions.Count - 1)] * 0.1f);
            }

            return newPositions;
        }

        /// <summary>
        /// Same kernel as smoothPositions, renormalized because averaging shortens unit vectors.
        /// </summary>
        private List<Vector2> smoothDirections(List<Vector2> directions)
        {
            List<Vector2> newDirections = new List<Vector2>();
            for (int i = 0; i < directions.Count; i++)
            {
                newDirections.Add((directions[Mathf.Max(i - 2, 0)] * 0.1f +
                    directions[Mathf.Max(i - 1, 0)] * 0.2f +
                    directions[i] * 0.4f +
                    directions[Mathf.Min(i + 1, directions.Count - 1)] * 0.2f +
                    directions[Mathf.Min(i + 2, directions.Count - 1)] * 0.1f).normalized);
            }

            return newDirections;
        }


        /// <summary>
        /// Raises cells within floatRadius of pos only if they are below fordHeight, setting them
        /// to fordHeight with 2% random variation; higher cells are left alone, so a ford never
        /// cuts into its banks.
        /// </summary>
        private void raisePosition(Vector2 pos, float floatRadius, float fordHeight)
        {
            int size = mHeightmap.GetLength(0);
            int maxFloatRadius = Mathf.RoundToInt(floatRadius);
            int maximumDistance = maxFloatRadius;

            int xMin = Mathf.RoundToInt(Mathf.Max(pos.x - maximumDistance, 0));
            int xMax = Mathf.RoundToInt(Mathf.Min(pos.x + maximumDistance, size));
            int yMin = Mathf.RoundToInt(Mathf.Max(pos.y - maximumDistance, 0));
            int yMax = Mathf.RoundToInt(Mathf.Min(pos.y + maximumDistance, size));

            for (int x = xMin; x < xMax; x++)
            {
                for (int y = yMin; y < yMax; y++)
                {
                    float localDistance = (pos - new Vector2(x, y)).magnitude;
                    float t = localDistance / floatRadius;
                    if (t <= 1f)
                    {
                        if (mHeightmap[x, y] < fordHeight)
                        {
                            mHeightmap[x, y] = fordHeight * (1.0f + mRandom.range(-0.02f, 0.02f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A version of the dig method that doesn't convert world coordinates to Heightfield coordinates.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="riverRadius"></param>
        /// <param name="direction"></param>
        private void digPosition(Vector2 pos, float riverRadius, Vector2 direction)
        {
            int size = mHeightmap.GetLength(0);
            // The box spans twice the rounded radius each way, because the flattening and wet zone
            // reach t = 2.
            int maxRadius = Mathf.RoundToInt(riverRadius);
            int maximumDistance = maxRadius * 2;


            float Depth = RiverGenerator.Depth / mParameters.Main.ChunkSize.y;

            int xMin = Mathf.RoundToInt(Mathf.Max(pos.x - maximumDistance, 0));
            int xMax = Mathf.RoundToInt(Mathf.Min(pos.x + maximumDistance, size));
            int yMin = Mathf.RoundToInt(Mathf.Max(pos.y - maximumDistance, 0));
            int yMax = Mathf.RoundToInt(Mathf.Min(pos.y + maximumDistance, size));

            for (int x = xMin; x < xMax; x++)
            {
                for (int y = yMin; y < yMax; y++)
                {
                    float localDistance = (pos - new Vector2(x, y)).magnitude;
                    // t is the distance in river radii: radius 14 and a cell 7 away give t = 0.5
                    // and getRiverShape(0.5) = -0.5, half the channel depth.
                    float t = localDistance / maxRadius;
                    float finalOffset = 0;
                    if (t <= 1f)
                    {
                        // Channel cut inside one radius, with noise of up to 10% of the depth.
                        finalOffset += getRiverShape(t) * Depth + mRandom.range(-Depth, Depth) * 0.1f;
                    }
                    if (t <= 2f)
                    {
                        // Out to two radii, terrain above water level is pulled toward 0.1, fully
                        // at the centre and fading to nothing at t = 2.
                        finalOffset += getRiverShape(t / 2f) * Mathf.Max(mHeightmap[x, y] - 0.1f, 0);
                    }

                    //Apply water to the waterDataMap.
                    if (t <= 2f)
                    {
                        // Sound is 1 at the centre line and falls to 0 at two radii.
                        float sound = (2 - t) * 0.5f;
                        byte humidity = (byte)Mathf.Clamp(Mathf.Max((int)mWaterDataMap[x, y].getHumidity(), Mathf.RoundToInt(sound * 255)), 0, 255);
                        float soundIntensity = Mathf.Max(sound, mWaterDataMap[x, y].getSoundIntensity());
                        mWaterDataMap[x, y] = new WaterData(humidity, WaterSound.River, soundIntensity);

                    }

                    if (t <= 1f)
                    {
                        // mPreviousDistances starts at 0, so the first pass writes any t below 1;
                        // later passes write only nearer the centre.
                        float previousDistance = 1f - mPreviousDistances[x, y];
                        if (t < previousDistance)
                        {
                            mBorderDirectionTexture[x, y] = new Color(0, direction.x, direction.y, 0);
                            mPreviousDistances[x, y] = 1f - t;
                        }
                    }
                    mOffsets[x, y] = Mathf.Min(mOffsets[x, y], finalOffset);
                }
            }
        }

        /// <summary>
        /// Cosine-shaped profile: -1 at t = 0, -0.5 at t = 0.5, 0 at t = 1; callers keep t within
        /// 0..1 because it falls again past 1.
        /// </summary>
        private float getRiverShape(float t)
        {
            return Mathf.Sin(t * Mathf.PI - Mathf.PI / 2.0f) * 0.5f - 0.5f;
        }

        private void initBorderDirectionTexture(int size)
        {
            mBorderDirectionTexture = new Vector4[size, size];
            mPreviousDistances = new float[size, size];
        }

        /// <summary>
        /// Must run once, after every river and lake has been dug and before fords and banks read
        /// the heights.
        /// </summary>
        private void applyOffsets()
        {
            int size = mHeightmap.GetLength(0);
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    mHeightmap[i, j] += mOffsets[i, j];
                }
            }
        }

        //Create a texture that only describes the border of water
        private void createBorderTexture(float[,] heightmap, TerrainParameters parameters)
        {
            // Stops one short of the edge because each cell averages itself with its +1 neighbours
            // on both axes.
            int size = heightmap.GetLength(0) - 1;
            // Threshold sits 2 height units below the 0.1 level.
            float waterHeight = 0.1f - 2.0f / parameters.Main.ChunkSize.y;

            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    float height = (heightmap[x, y + 1] + heightmap[x + 1, y] + heightmap[x, y] + heightmap[x + 1, y + 1]) * 0.25f;
                    float noiseT = 0;
                    if (height < 0.1f)
                    {
                        float transitionLength = 0.05f;
                        // 0 when the average is at or below 95% of waterHeight, 1 at waterHeight;
                        // with ChunkSize.y 100, waterHeight is 0.08 and a height of 0.078 gives
                        // 0.5.
                        noiseT = Mathf.Clamp01(((height / waterHeight) - (1.0f - transitionLength)) / transitionLength);
                    }
                    else
                    {
                        noiseT = 1;
                    }
                    // Only the x channel is written, which keeps the directions and type flag set
                    // while digging.
                    mBorderDirectionTexture[x, y].x = noiseT;
                }
            }
        }

        /// <summary>
        /// Returns the live array, not a copy.
        /// </summary>
        public Vector4[,] getBorderDirectionTexture()
        {
            return mBorderDirectionTexture;
        }

        /// <summary>
        /// Returns the live list of river banks (null fishable position) and lake banks (lake
        /// centre).
        /// </summary>
        public List<BankDefinition> getBanks()
        {
            return mBanks;
        }

        /// <summary>
        /// Unlike isInGameArea, checks y against the terrain's z extent, so non-square terrains are
        /// handled.
        /// </summary>
        private bool isInPlayableArea(Vector2 position)
        {
            float playableAreaMargin = TerrainConstants.PlayableAreaMargin;
            Vector3 terrainSize = mParameters.Main.getTerrainSize();
            return (position.x > playableAreaMargin && position.x < terrainSize.x - playableAreaMargin && position.y > playableAreaMargin && position.y < terrainSize.z - playableAreaMargin);
        }

    }
}
