/*
 * Builds the game's terrain world, then animates how it looks across seasons and weather. Loading
 * is a queue of stage methods. Terrain data is generated on a worker thread and Unity chunks are
 * created one per call. Wind, light, props, water, sky and the visual, weather, wind and fog
 * settings follow. After loading, fixedUpdate advances separate cross-fades for visual setup,
 * weather, fog and wind; each rests at -1 and rises from 0 to 1 at 0.125 per time unit. The nested
 * SaveState holds what is saved, including harvested and cut tree records. setScenarioParameters
 * must precede init, and the save state must be set before loading.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;
using UnityStandardAssets.ImageEffects;

using MeldeMex;

namespace DawnOfMan
{
    public class TerrainManager : TransientSingleton<TerrainManager>, SelfSerializable
    {
        /// <summary>
        /// Holds the serialized state. initState and deserialize fill it before loading, and the
        /// loading stages read it. serialize refreshes it from the helpers before writing.
        /// </summary>
        private SaveState mSaveState = new SaveState();

		/// <summary>
		/// Filled in place by setScenarioParameters from the environment file. Its Seasons array
		/// drives the time-of-year lookup, and init fills its unset noise settings from the terrain
		/// parameters.
		/// </summary>
		private EnvironmentDefinition mEnvironment = new EnvironmentDefinition();
		/// <summary>
		/// Current season; setSeason compares it by reference, so a new transition starts only when
		/// the season object changes.
		/// </summary>
		private SeasonDefinition mSeason;
		private ScenarioLocation mLocation = null;

		private VisualSetup mVisualSetup;
		/// <summary>
		/// Visual setup cross-fade progress: -1 means idle; otherwise it runs 0 to 1 over eight
		/// time units while mPreviousVisualSetup and mVisualSetup are blended.
		/// </summary>
		private float mVisualSetupTransition = -1.0f;
		private VisualSetup mPreviousVisualSetup;
		/// <summary>
		/// Makes the halfway splat texture swap in updateVisualSetupInterpolation happen only once
		/// per transition.
		/// </summary>
		private bool mSplatPrototypesUpdated = false;
		
		/// <summary>
		/// Weather cross-fade progress with the same -1 idle convention; it also paces the sky
		/// blend and the particle effect swap.
		/// </summary>
		private float mWeatherTransition = -1.0f;
		/// <summary>
		/// Set to the outgoing weather by startWeatherTransition, which runs before any read
		/// through getPreviousWeatherCondition.
		/// </summary>
		private Weather mPreviousWeather = Weather.Count;
		private const string WeatherEffectObjectName = "WeatherEffect";
		private WindZone mWindZone;
		private GameObject mWeatherEffect;
		/// <summary>
		/// Constant emission rate read from the current effect's particle system when it was
		/// created; the fade-in and fade-out scale this value.
		/// </summary>
		private float mWeatherEffectOriginalRate;
		/// <summary>
		/// Ensures the old weather effect is destroyed and the new one created only once after the
		/// transition passes halfway.
		/// </summary>
		private bool mEffectSwapDone = false;
		
		private float mRenderParameterTransition = -1.0f;
		/// <summary>
		/// Fog color and density captured when a weather or visual setup transition starts; the fog
		/// blend runs from these toward the current targets.
		/// </summary>
		private RenderParameters mPreviousRenderParameters;
		
		private float mWindTransition = -1.0f;
		/// <summary>
		/// Wind before the current transition; the blend runs from its strength and particle angle
		/// to those of mSaveState.Wind.
		/// </summary>
		private Wind mPreviousWind = Wind.Count;

		private TerrainParameters mTerrainParameters;
		private GeneratedTerrain mGeneratedTerrain;
		private TerrainGenerator mTerrainGenerator;
		
		private GameObject mTerrainObject;
		private GameObject mParticleCollisionPlane;
		
		/// <summary>
		/// Ordered stage list, filled in init and advanced by updateLoad; each stage reports true
		/// when its work is done.
		/// </summary>
		private LoadingStages mLoadingStages = new LoadingStages();

		private TerrainObjectHelper mTerrainObjectHelper;
		private TreeModelHelper mTreeModelHelper;

		/// <summary>
		/// Runs createThread; updateGenerateTerrain polls it and clears it once the thread has
		/// finished.
		/// </summary>
		private Thread mWorkerThread;
		/// <summary>
		/// Chunk cursor for createTerrainAssets, advancing x first and then y; getLoadProgress also
		/// reads it to estimate progress.
		/// </summary>
		private Vector2i mCurrentTerrainAsset;

		private PropModelHelper mPropModelHelper;
		private DetailHelper mDetailHelper;

		private static readonly int ShaderIdBorderDirectionTex = Shader.PropertyToID("_BorderDirectionTex");

		/// <summary>
		/// Textures created here, such as the border direction texture, are kept so destroy
		/// releases them.
		/// </summary>
		private ObjectList<Texture2D> mExtraTextures = new ObjectList<Texture2D>();
		
		private String mEnvironmentPath;
		private int mSize;

		private SkyHelper mSkyHelper;
		private RandomGenerator mRandom;
		
		private Light mLight;
		private Material mWaterMaterial;

		private PerformanceTimer mTimer = 
			new PerformanceTimer("TerrainManager.fixedUpdate()");

		/// <summary>
		/// The fields that go into a save. The three lists of terrain modifications are filled by
		/// serialize or deserialize and cleared by initEnd once applied.
		/// </summary>
		private class SaveState
		{
			public List<SerializableTreeInstance> ModifiedTreeInstances;
			public List<Minable> ModifiedMineables;
			public List<SerializableLayer> Layers;
			public Weather Weather = Weather.Sunny;
			public Wind Wind = Wind.Calm;
			public int SkyIndex = 0;
			public String VisualSetupId = null;
			public String SeasonId = null;
			/// <summary>
			/// Countdown until the snow visual setup replaces the season's setup; zero or less
			/// means no switch is pending.
			/// </summary>
			public float SwitchToSnowTime = 0.0f;
			/// <summary>
			/// Trees whose resources were taken. Each entry keeps the original tree and, when a
			/// harvested model was swapped in, the swapper tree.
			/// </summary>
			public List<HarvestedTreeData> HarvestedTrees = new List<HarvestedTreeData>();
			/// <summary>
			/// Trees that were cut down and are waiting to regrow; an entry leaves the list once
			/// its tree is back at its original height.
			/// </summary>
			public List<TreeRegrowthData> CutTrees = new List<TreeRegrowthData>();
		}

		#region state initialization
		/// <summary>
		/// Copies the chosen season, visual setup, weather and wind into the save state; the
		/// loading stages then use these in place of defaults.
		/// </summary>
		public void initState(StartingConditions startingConditions)
		{
			mSaveState.SeasonId = startingConditions.SeasonId;
			mSaveState.VisualSetupId = startingConditions.VisualSetupId;
			if (mSaveState.SeasonId != null && mSaveState.VisualSetupId == null)
			{
				// season id overrides visual setup
				mSaveState.VisualSetupId = getSeason(mSaveState.SeasonId).SetupId;
			}
			mSaveState.Weather = startingConditions.Weather;
			mSaveState.Wind = startingConditions.Wind;
		}
		#endregion

		#region general initialization
		/// <summary>
		/// Loads the shared terrain parameters from the prefab, sizes them with the scenario's
		/// chunk count and queues the loading stages. It reads mSize, mLocation and mEnvironment,
		/// so setScenarioParameters must have run first.
		/// </summary>
		public void init(float detailDistance, float detailDensity)
		{
			TerrainParameters terrainParameters =
				ResourceUtil.load<GameObject>("Terrain/PrefabTerrainDefinitions").
					GetComponent<TerrainParametersEditor>().getParameters();
			// Chunks is the per-side chunk count; getTerrainSize multiplies by it and the chunk
			// creation loop runs it in both directions.
			terrainParameters.Main.Chunks = mSize;
            
            // A null amplitude array means the environment file set none, so the prefab default
            // applies.
            if (mEnvironment.NoiseAmplitudes == null)
            {
                mEnvironment.NoiseAmplitudes = terrainParameters.Heightmap.NoiseAmplitudes;
            }

            // Single.MaxValue marks an offset the environment left unset; any other value, zero
            // included, is kept.
            if (mEnvironment.DistanceHeightOffset == Single.MaxValue)
            {
                mEnvironment.DistanceHeightOffset = terrainParameters.Heightmap.DistanceHeightOffset;
            }

			mRandom = new RandomGenerator(mLocation.Seed);
			mTreeModelHelper = new TreeModelHelper();
			mTerrainObjectHelper = new TerrainObjectHelper();
			mPropModelHelper = new PropModelHelper();
			mDetailHelper = new DetailHelper();
			mSkyHelper = new SkyHelper();
			
			mTerrainParameters = terrainParameters;
			// Order matters here. The terrain object made in createTerrainAssetsStart parents
			// everything after it. createLight must precede initVisualSetup, createWind precedes
			// initWind, and createWaterPlane makes the collision plane that initWeather's particle
			// effect uses. updateGenerateTerrain and createTerrainAssets return false until
			// finished, so they rely on a stage being repeated until it returns true.
			mLoadingStages.add(initGenerateTerrain);
			mLoadingStages.add(updateGenerateTerrain);
			mLoadingStages.add(createTerrainAssetsStart);
			mLoadingStages.add(createTerrainAssets);
			mLoadingStages.add(createTerrainAssetsEnd);
			mLoadingStages.add(createWind);
			mLoadingStages.add(createLight);
			mLoadingStages.add(createBackdrops);
			mLoadingStages.add(createProps);
			mLoadingStages.add(createDeposits);
			mLoadingStages.add(createWaterPlane);
			mLoadingStages.add(createSkydome);
			mLoadingStages.add(initVisualSetup);
			mLoadingStages.add(initWeather);
			mLoadingStages.add(initWind);
			mLoadingStages.add(initRenderParameters);
			mLoadingStages.add(initEnd);

			// Applied here because the helper is created above; later changes go through
			// setDetailDistance and setDetailDensity.
			mTerrainObjectHelper.setDetailDistance(detailDistance);
			mTerrainObjectHelper.setDetailDensity(detailDensity);
		}

		public void initNavigation()
		{
			mPropModelHelper.initNavigation();
		}
		#endregion

		/// <summary>
		/// Releases the helpers and the Unity objects created here. The light, wind zone, water
		/// plane and weather effect are parented to the terrain object, so destroying it removes
		/// them with it.
		/// </summary>
		public override void destroy()
		{
			base.destroy();
			
			mTreeModelHelper.destroy();
			mPropModelHelper.destroy();
			mTerrainObjectHelper.destroy();
			mExtraTextures.destroy();
			mSkyHelper.destroy();
			
			UnityEngine.Object.Destroy(mWaterMaterial);
			UnityEngine.Object.Destroy(mTerrainObject);
			UnityEngine.Object.Destroy(mParticleCollisionPlane);
			mTerrainObject = null;
		}
		
		#region updates
		/// <summary>
		/// Each fixed step picks the season from the time of year, then advances each running
		/// transition. A season change here starts a visual setup transition and a fog transition,
		/// and both begin advancing in this same call. This needs loading to have set mSeason,
		/// mVisualSetup and mTerrainParameters.
		/// </summary>
		public void fixedUpdate(float timeStep, float timeOfYear)
		{
			mTimer.startSample();

			setTimeOfYear(timeOfYear);

			if (mVisualSetupTransition != -1.0f)
			{
				updateVisualSetupTransition(timeStep);
			}
			
			if (mWeatherTransition != -1.0f)
			{
				updateWeatherTransition(timeStep);
			}

			if (mRenderParameterTransition != -1.0f)
			{
				updateRenderParametersTransition(timeStep);
			}
			
			// The snow countdown runs in the same units as timeStep: with the 12 set by
			// checkSwitchToSnowSetup and a step of 0.5, the switch happens on the 24th step. A
			// visual transition started here begins advancing on the next call.
			if (mSaveState.SwitchToSnowTime > 0.0f)
			{
				mSaveState.SwitchToSnowTime -= timeStep;
				if (mSaveState.SwitchToSnowTime <= 0.0f)
				{
					switchToSnowSetup();
				}
			}

			if (mWindTransition != -1.0f)
			{
				updateWindTransition(timeStep);
			}

			mTimer.stopSample();
		}

		/// <summary>
		/// Keeps the weather particles positioned relative to the camera every frame.
		/// </summary>
		public void update(float timeStep)
		{
			if (mWeatherEffect != null)
			{
				updateWeatherEffectPosition(mWeatherEffect);
			}
		}

		public void onGui()
		{
		}
		
		public void tick()
		{
		}

		#endregion

		#region access
		
		/// <summary>
		/// Stores the scenario inputs and fills mEnvironment from the environment file at that
		/// path; init depends on all three.
		/// </summary>
		public void setScenarioParameters(
			String environmentPath, int size, ScenarioLocation location)
		{
			mEnvironmentPath = environmentPath;
			mSize = size;
			mLocation = location;
			
			Deserializer.deserializePath(mEnvironmentPath, mEnvironment,
				new DeserializerState());
		}
		
		/// <summary>
		/// Walks the cumulative season durations and picks the first season whose end lies past
		/// timeOfYear. With durations of 0.25 each and timeOfYear 0.6, the running sums are 0.25,
		/// 0.5 and 0.75, so the third season is chosen. A time at or beyond the total matches none
		/// and leaves the season unchanged.
		/// </summary>
		private void setTimeOfYear(float timeOfYear)
		{
			int seasonCount = mEnvironment.Seasons.Length;
			float elapsed = 0.0f;
			for (int seasonIndex = 0; seasonIndex < seasonCount; ++seasonIndex)
			{
				elapsed += mEnvironment.Seasons[seasonIndex].Duration;
				if (timeOfYear < elapsed)
				{
					setSeason(mEnvironment.Seasons[seasonIndex]);
					break;
				}
			}
		}

		/// <summary>
		/// Returns the start and end times of the season using the same running sum; with four
		/// seasons of 0.25, the third yields 0.5 to 0.75. An unknown id throws.
		/// </summary>
		public FloatRange getSeasonTimeRange(String seasonId)
		{
			int seasonCount = mEnvironment.Seasons.Length;
			float elapsed = 0.0f;
			for (int i = 0; i < seasonCount; ++i)
			{
				if (mEnvironment.Seasons[i].Id == seasonId)
				{
					return new FloatRange(elapsed, elapsed + mEnvironment.Seasons[i].Duration);
				}
				elapsed += mEnvironment.Seasons[i].Duration;
			}
			
			throw new Exception("Invalid season id: " + seasonId);			
		}
		
		/// <summary>
		/// Fog follows the setup's horizon color unless the current weather overrides it with its
		/// own sky's color.
		/// </summary>
		private Color getCurrentFogColor()
		{
			WeatherCondition weatherCondition = getWeatherCondition();

			if (!weatherCondition.OverrideFogColor)
			{
				return mVisualSetup.HorizonColor;
			}

			return getSky(weatherCondition.SkyIndex).Color;
		}

		/// <summary>
		/// Sets the sky texture for the saved sky index at once and marks the weather transition as
		/// finished.
		/// </summary>
		private bool initSky()
		{
			mSkyHelper.setSky(getSky(mSaveState.SkyIndex).Texture);
			mWeatherTransition = -1.0f;
			return true;
		}
		
		/// <summary>
		/// Last loading stage: after the helper finishes generation, the saved tree, detail and
		/// mineable changes are reapplied. Clearing them afterwards keeps them from being applied
		/// twice; serialize gathers fresh copies when saving.
		/// </summary>
		private bool initEnd()
		{
			mTerrainObjectHelper.onGenerationDone();
			if (mSaveState.ModifiedTreeInstances != null)
			{
				mTerrainObjectHelper.applyModifiedTreeInstances(
					mSaveState.ModifiedTreeInstances);
			}
			if (mSaveState.Layers != null)
			{
				mTerrainObjectHelper.applyDetailLayers(
						mTerrainParameters, mSaveState.Layers);
			}
			if (mSaveState.ModifiedMineables != null)
			{
				mPropModelHelper.applyMinables(mSaveState.ModifiedMineables);
			}

			mSaveState.ModifiedTreeInstances = null;
			mSaveState.ModifiedMineables = null;
			mSaveState.Layers = null;
			return true;
		}
		
		/// <summary>
		/// Only a different season object triggers work. The visual setup cross-fade toward that
		/// season's setup starts, and SeasonManager receives the setup's prop variation index as a
		/// TextureSet.
		/// </summary>
		private void setSeason(SeasonDefinition seasonDefinition)
		{
			if (mSeason != seasonDefinition)
			{
				mSeason = seasonDefinition;
				startVisualSetupTransition(seasonDefinition.SetupId);
				SeasonManager.CurrentInstance.onVisualSetupChange(
					(TextureSet)getVisualSetup(seasonDefinition.SetupId).PropVariationIndex);
			}
		}
		
		/// <summary>
		/// The same weather is ignored. startWeatherTransition stores the new weather first, so
		/// checkSwitchToSnowSetup sees the new condition.
		/// </summary>
		public void setWeather(Weather weather)
		{
			if (weather != mSaveState.Weather)
			{
				startWeatherTransition(weather);
				checkSwitchToSnowSetup();
			}
		}

		public Weather getWeather()
		{
			return mSaveState.Weather;
		}
		
		public Wind getWind()
		{
			return mSaveState.Wind;
		}
		
		/// <summary>
		/// The same wind is ignored; otherwise strength and particle angle blend over eight time
		/// units.
		/// </summary>
		public void setWind(Wind wind)
		{
			if (wind != mSaveState.Wind)
			{
				startWindTransition(wind);
			}
		}

		/// <summary>
		/// Index into the sky prototype list; weather conditions and SkyIndex refer to entries
		/// here.
		/// </summary>
		private SkyPrototypeParameters getSky(Int32 index)
		{
			return mTerrainParameters.Sky.Skies[index];
		}
		
		/// <summary>
		/// Arms the snow countdown, or re-arms it to the full 12, when the new weather is snowy and
		/// the current season names a snow setup. Otherwise any pending countdown is left as it is.
		/// </summary>
		private void checkSwitchToSnowSetup()
		{
			if (getWeatherCondition().Snowy)
			{
				if (mSeason.SnowSetupId != null)
				{
					mSaveState.SwitchToSnowTime = 12.0f;
				}
			}
		}
		
		/// <summary>
		/// Starts the cross-fade only if the snow setup is not already active, but notifies
		/// SeasonManager either way.
		/// </summary>
		private void switchToSnowSetup()
		{
			if (mSeason.SnowSetupId != null)
			{
				VisualSetup visualSetup = getVisualSetup(mSeason.SnowSetupId);
				if (visualSetup != mVisualSetup)
				{
					startVisualSetupTransition(mSeason.SnowSetupId);
				}

				SeasonManager.CurrentInstance.onVisualSetupChange((TextureSet)visualSetup.PropVariationIndex);
			}
		}
		
		/// <summary>
		/// Places the effect 40 units ahead of and 30 above the camera. It then shifts the effect
		/// along world forward by the wind particle angle value: wind index 2 gives -40, so 40
		/// units back.
		/// </summary>
		private void updateWeatherEffectPosition(GameObject weatherEffect)
		{
            GameObject cameraObject = GameCamera.CurrentInstance.getCameraObject();
			weatherEffect.transform.position =
				cameraObject.transform.position +
				cameraObject.transform.forward * 40.0f + 
				cameraObject.transform.up * 30.0f +
				Constants.Vector3Forward * getWindParticleAngle(mSaveState.Wind);
		}

		#region loading
		public void updateLoad()
		{
			mLoadingStages.updateLoad();
		}

		public bool isLoaded()
		{
			return mLoadingStages.isLoaded();
		}

		/// <summary>
		/// Weighted sum: 0.3 for loading stages, 0.4 for chunks created and 0.3 for the generator's
		/// progress. With 4 chunks per side and the cursor at x 2, y 1, the chunk part is 0.4 ×
		/// (1×4+2)/(16−1) = 0.16.
		/// </summary>
		public float getLoadProgress()
		{
			float sum = mLoadingStages.getProgress() * 0.3f;
			if (mTerrainParameters != null)
			{
				int chunks = mTerrainParameters.Main.Chunks;
				sum += 0.4f * (
					mCurrentTerrainAsset.y * chunks + mCurrentTerrainAsset.x) /
						(chunks * chunks - 1.0f);
			}
			if (mTerrainGenerator != null)
			{
				sum += mTerrainGenerator.getProgress() * 0.3f;
			}
			
			return sum;
		}

		public GeneratedTerrain getTerrain()
		{
			return mGeneratedTerrain;
		}
		#endregion

		/// <summary>
		/// Worker thread body. Generation errors go to ErrorManager, and the outer catch logs if
		/// reporting itself fails. The thread ends in every case, so updateGenerateTerrain still
		/// sees it finish.
		/// </summary>
		public void createThread()
		{
		    try
            {
                try
                {
                    doCreateThread(mTerrainParameters, mEnvironment, mLocation);
                }
                catch (Exception e)
                {
                    ErrorManager.setError(e);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
		}

		/// <summary>
		/// Picks the heightmap generator for the configured algorithm and runs full terrain
		/// generation. mTerrainGenerator is assigned before generate, so the main thread can poll
		/// its progress in getLoadProgress. mGeneratedTerrain is read only after the thread has
		/// ended.
		/// </summary>
		public void doCreateThread(
			TerrainParameters terrainParameters, EnvironmentDefinition environment,
			ScenarioLocation location)
		{
			HeightmapGenerator heightmapGenerator = null;

			switch (terrainParameters.Heightmap.Algorithm)
			{
				case HeightmapAlgorithm.DiamondSquare:
					heightmapGenerator = new HeightmapGeneratorDiamondSquare();
					break;
				case HeightmapAlgorithm.Perlin:
					heightmapGenerator = new HeightmapGeneratorPerlin();
					break;
				case HeightmapAlgorithm.HexPerlin:
					heightmapGenerator = new HeightmapGeneratorHexPerlin();
					break;
			}

			mTerrainGenerator = new TerrainGenerator();
			mGeneratedTerrain =
				mTerrainGenerator.generate(
					heightmapGenerator, terrainParameters, environment, location,
					mRandom);
		}		
		
		private bool initGenerateTerrain()
		{
			// Returns at once; the next stage waits for the thread to end.
			mWorkerThread = new Thread (createThread);
			mWorkerThread.Start();
			return true;
		}

		/// <summary>
		/// Returns false while the thread runs. Once it has ended, the thread reference is dropped
		/// and any existing terrain object is destroyed before the asset stages build a fresh one.
		/// </summary>
		private bool updateGenerateTerrain()
		{
			if (mWorkerThread != null)
			{
				if (!mWorkerThread.IsAlive)
				{
					mWorkerThread = null;
					UnityEngine.Object.Destroy(mTerrainObject);
					mTerrainObject = null;
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Resolves the visual setup and season from the save state, falling back to the first
		/// entries. It then creates the root "Terrain" object and initializes the helpers with
		/// splat, tree and detail prototypes. The alphamap is fused before any chunk reads it in
		/// createTerrainAssets.
		/// </summary>
		private bool createTerrainAssetsStart()
		{
			int heightmapSize = mTerrainParameters.getHeightmapSize();
			int alphamapSize = mTerrainParameters.getAlphamapSize();

			mVisualSetup = mSaveState.VisualSetupId != null ?
				getVisualSetup(mSaveState.VisualSetupId) :
				mTerrainParameters.VisualParameters.Setups[0];
			mSeason = mSaveState.SeasonId != null ? getSeason(mSaveState.SeasonId) :
				mEnvironment.Seasons[0];
			mTerrainObject = new GameObject();
			mTerrainObject.name = "Terrain";

			SplatPrototype[] splatPrototypes =
				mTerrainObjectHelper.createSplatPrototypes(mVisualSetup);
			
			mTreeModelHelper.init(mTerrainObject, mTerrainParameters.Trees);

			TreePrototype[] treePrototypes = mTreeModelHelper.createTreePrototypes();

			mDetailHelper.init();

			DetailPrototype[] detailPrototypes =
				mDetailHelper.createDetailPrototypes(mTerrainParameters);

			mTerrainObjectHelper.init(mTerrainObject, mTerrainParameters, splatPrototypes,
										treePrototypes, detailPrototypes);
			
			mPropModelHelper.init(mTerrainObject);
			
			Debug.Log("Creating terrain. Heightmap: " +
			          heightmapSize + "x" + heightmapSize +
			          ", Alphamap: " +
			          alphamapSize + "x" + alphamapSize);
			
			fuseAlphas(mGeneratedTerrain.getAlphamap(),
				mTerrainParameters.Alphamap.getChunkSize());
			
			return true;
		}
		
		/// <summary>
		/// Creates one chunk per call in row order. With 2 chunks per side the cursor visits (0,0),
		/// (1,0), (0,1) and (1,1). After the fourth call it moves to (0,2), so that call returns
		/// true.
		/// </summary>
		private bool createTerrainAssets()
		{
			int chunks = mTerrainParameters.Main.Chunks;
			mTerrainObjectHelper.initComponent(mCurrentTerrainAsset, mGeneratedTerrain);

			++mCurrentTerrainAsset.x;
			if (mCurrentTerrainAsset.x == chunks)
			{
				mCurrentTerrainAsset.x = 0;
				++mCurrentTerrainAsset.y;
			}

			return mCurrentTerrainAsset.y >= chunks;
		}

		/// <summary>
		/// Neighbour links need every chunk to exist, hence a separate stage after the chunk loop.
		/// </summary>
		private bool createTerrainAssetsEnd()
		{
			mTerrainObjectHelper.initTerrainNeighbours();
			return true;
		}

		/// <summary>
		/// Centered on the terrain with a radius of the terrain width. initWind later replaces the
		/// strength set here with the saved wind's value, and the parenting keeps the world
		/// position.
		/// </summary>
		private bool createWind()
		{
			GameObject windObject = new GameObject();
			windObject.name = "Wind Zone";
			mWindZone = windObject.AddComponent<WindZone>();
			mWindZone.radius = mTerrainParameters.Main.getTerrainSize().x;
			mWindZone.transform.position =
				mTerrainParameters.Main.getTerrainSize() * 0.5f;
			mWindZone.windMain = 0.2f;
			mWindZone.windTurbulence = 0.05f;
			mWindZone.transform.SetParent(mTerrainObject.transform, true);
			return true;
		}

        private void fuseAlphas(float[,,] alphamap, int chunkAlphamapSize)
        {
	        int alphamapSize = alphamap.GetLength(0);
            int layerCount = alphamap.GetLength(2);

            for (int edge = chunkAlphamapSize; edge < alphamapSize; edge += chunkAlphamapSize)
            {
	            for (int j = 0; j < alphamapSize; ++j)
	            {
		            for (int layerIndex = 0; layerIndex < layerCount; ++layerIndex)
		            {
			            float value = alphamap[j, edge, layerIndex];
			            alphamap[j, edge - 1, layerIndex] = value;
			            alphamap[j, edge + 1, layerIndex] = value;
		            }
	            }
            }
	        
            for (int edge = chunkAlphamapSize; edge < alphamapSize; edge += chunkAlphamapSize)
            {
	            for (int j = 0; j < alphamapSize; ++j)
	            {
		            for (int layerIndex = 0; layerIndex < layerCount; ++layerIndex)
		            {
			            float value = alphamap[edge, j, layerIndex];
			            alphamap[edge - 1, j, layerIndex] = value;
			            alphamap[edge + 1, j, layerIndex] = value;
		            }
	            }
            }
        }
		
		/// <summary>
		/// After props are placed, trees and details are cleared under each prop. The size used is
		/// the larger horizontal extent of its first child renderer's bounds, so each prop needs a
		/// Renderer in its hierarchy.
		/// </summary>
		private bool createProps()
		{
			mPropModelHelper.createProps(
					mTerrainObject, mTerrainParameters, mEnvironment, mRandom);

			List<PropData> props = mPropModelHelper.getProps();
			int count = props.Count;
			for (int i = 0; i < count; ++i) {
				GameObject obj = props[i].getGameObject();

				Vector3 extents =
					obj.GetComponentInChildren<Renderer>().bounds.extents;

				Vector3 position = obj.transform.position;
				float size = Mathf.Max(extents.x, extents.z);

				mTerrainObjectHelper.eliminateTreeInstances(position, size);
				mTerrainObjectHelper.removeDetails(position, size);
			}
			return true;
		}
		
		/// <summary>
		/// Deposits are placed only when the environment defines any.
		/// </summary>
		private bool createDeposits()
		{
			if (mEnvironment.anyDeposits())
			{
				mPropModelHelper.createDeposits(
					mTerrainObject, mTerrainParameters, mEnvironment, mRandom);
			}
			return true;
		}

		private bool createBackdrops()
		{
			mPropModelHelper.createBackdrops(
				mTerrainObject, mTerrainParameters, mRandom);
			return true;
		}
		
		/// <summary>
		/// Builds a quad over the terrain footprint as water, at 10% of terrain height minus 2 (18
		/// for a height of 200). An empty object at the same spot gives weather particles something
		/// to collide with. The generated border direction grid is baked into a texture for the
		/// water material.
		/// </summary>
		private bool createWaterPlane()
		{
			Vector3 terrainSize = mTerrainParameters.Main.getTerrainSize();
			
			GameObject waterPlane =
				GameObject.CreatePrimitive(PrimitiveType.Quad);
			
			waterPlane.name = "WaterPlane";
			waterPlane.transform.localScale =
				new Vector3(terrainSize.x, terrainSize.z, 1.0f);
			waterPlane.transform.forward = Constants.Vector3Down; // looking up
			waterPlane.transform.position = new Vector3(
				terrainSize.x * 0.5f,
				0.1f * terrainSize.y - 2.0f,
				terrainSize.z * 0.5f);
			waterPlane.transform.SetParent(mTerrainObject.transform, false);
			waterPlane.layer = LayerMask.NameToLayer("WaterPlane");

			mParticleCollisionPlane = new GameObject();
			mParticleCollisionPlane.name = "ParticleWaterCollision";
			mParticleCollisionPlane.transform.SetParent(mTerrainObject.transform, false);
            mParticleCollisionPlane.transform.position = waterPlane.transform.position;
            
            
            mWaterMaterial =
				ResourceUtil.instantiate<Material>(
					"Terrain/Water/MaterialTerrainWater");

			Vector4 [,] dirGrid = mGeneratedTerrain.getBorderDirectionTexture();

			// count is the grid width divided by step; with a step of 1 every cell becomes one
			// texel.
			int step = 1;
			int count = dirGrid.GetLength(0) / step;

			// RGBA32 with mipmaps; the final true selects linear color space, so values are stored
			// without sRGB conversion.
			Texture2D texture = new Texture2D(
				count, count, TextureFormat.RGBA32,
				true,
				true);
			
			texture.name = "BorderDirectionTexture";
			
			mExtraTextures.add(texture);
			
			for (int y = 0; y < count; ++y)
			{
				for (int x = 0; x < count; ++x)
				{
					Vector4 value = dirGrid[x * step, y * step];
					
					// The y and z components are mapped from -1..1 into 0..1 for the unsigned
					// texture: -1 becomes 0, 0 becomes 0.5 and 1 becomes 1. The x and w components
					// are stored as given, and dirGrid is indexed x first.
					Color color = new Color(
						value.x, value.y * 0.5f + 0.5f, value.z * 0.5f + 0.5f,
						value.w);
					
					texture.SetPixel(x, y, color);
				}
			}
			
			// Apply uploads the pixel data; without it the SetPixel changes would not reach the
			// GPU.
			texture.Apply();

			mWaterMaterial.SetTexture(ShaderIdBorderDirectionTex, texture);

			Renderer renderer = waterPlane.GetComponent<Renderer>();
			renderer.material = mWaterMaterial;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			
			return true;
		}

		private bool createSkydome()
		{
			mSkyHelper.createSkydome(mTerrainObject, mTerrainParameters);
			return true;
		}
				
		/// <summary>
		/// A directional light parented to the terrain. Flat ambient mode makes
		/// RenderSettings.ambientLight, set from the visual setup, the single ambient color.
		/// </summary>
		private bool createLight()
		{
			GameObject lightObject =  new GameObject();
			lightObject.transform.parent = mTerrainObject.transform;
			lightObject.name = "SunLight";
			mLight = lightObject.AddComponent<Light>();
			mLight.type = LightType.Directional;
			
			mLight.shadows = LightShadows.Soft;

			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			
			initLightParameters();
			return true;
		}

		/// <summary>
		/// Keeps the current yaw and sets the pitch to the setup's light angle times the
		/// environment's sun factor, clamped to 20 to 90 degrees. Angle 60 with factor 0.5 gives
		/// 30; with factor 2 it gives 120, clamped to 90.
		/// </summary>
		private void initLightParameters()
		{
			float angleY = mLight.gameObject.transform.rotation.eulerAngles.y;
			mLight.gameObject.transform.rotation =
				Quaternion.Euler(
					Mathf.Clamp(mVisualSetup.LightAngle * mEnvironment.SunAngleFactor,
						20.0f, 90.0f),
					angleY, 0.0f);
			mLight.color = mVisualSetup.LightColor;
			mLight.shadowStrength = mTerrainParameters.VisualParameters.ShadowStrenght;
			RenderSettings.ambientLight = mVisualSetup.LightAmbient;
		}

		/// <summary>
		/// Sets the fog and the shader horizon color to their final values at once. Density is the
		/// setup's scattering intensity times the weather's fog multiplier.
		/// </summary>
		private bool initRenderParameters()
		{
			Color fogColor = getCurrentFogColor();
			RenderSettings.fogColor = fogColor;

			RenderSettings.fogDensity =
				mVisualSetup.ScatteringIntensity * getWeatherCondition().FogMultiplier;

			Shader.SetGlobalVector(TerrainShaderIds.HorizonColor, fogColor);
			return true;
		}
		
		/// <summary>
		/// Fog blends over eight time units at 0.125 per unit, then snaps to the exact target
		/// through initRenderParameters.
		/// </summary>
		private void updateRenderParametersTransition(float timeStep)
		{
			mRenderParameterTransition +=
				timeStep * 0.125f;

			if (mRenderParameterTransition < 1.0f)
			{
				updateRenderParamatersInterpolation();
			}
			else
			{
				mRenderParameterTransition = -1.0f;
				initRenderParameters();
			}
			
		}
		
		/// <summary>
		/// The target is recomputed each step from the current setup and weather, so the blend
		/// follows whichever of the two changed. The start values are the snapshot taken when the
		/// transition began.
		/// </summary>
		private void updateRenderParamatersInterpolation()
		{
			float intensity =
				mVisualSetup.ScatteringIntensity * getWeatherCondition().FogMultiplier;
			Color color = Color.Lerp(
				mPreviousRenderParameters.getFogColor(), getCurrentFogColor(),
				mRenderParameterTransition);
			
			RenderSettings.fogColor = color;
			RenderSettings.fogDensity =
				Mathf.Lerp(mPreviousRenderParameters.getFogIntensity(),
					intensity, mRenderParameterTransition);
			Shader.SetGlobalVector(TerrainShaderIds.HorizonColor, color);
		}
		#endregion

		public SeasonDefinition getSeasonDefinition()
		{

			return mSeason;
		}

		/// <summary>
		/// Returns null for an unknown id; getSeasonIndex returns -1 instead.
		/// </summary>
		public SeasonDefinition getSeason(String id)
		{
			int seasonCount = mEnvironment.Seasons.Length;
			for (int i = 0; i < seasonCount; ++i)
			{
				if (mEnvironment.Seasons[i].Id == id)
				{
					return mEnvironment.Seasons[i];
				}
			}

			return null;
		}

		public int getSeasonIndex(String id)
		{
			int seasonCount = mEnvironment.Seasons.Length;
			for (int i = 0; i < seasonCount; ++i)
			{
				if (mEnvironment.Seasons[i].Id == id)
				{
					return i;
				}
			}

			return -1;
		}

		public int getSeasonCount()
		{
			return mEnvironment.Seasons.Length;
		}
		
		public VisualSetup getVisualSetup()
		{
			return mVisualSetup;
		}

		/// <summary>
		/// The conditions array is indexed by the Weather enum value, so its order must match the
		/// enum.
		/// </summary>
		public WeatherCondition getWeatherCondition()
		{
			return mTerrainParameters.Weather.WeatherConditions[(int)mSaveState.Weather];
		}
		
		public WeatherCondition getPreviousWeatherCondition()
		{
			return mTerrainParameters.Weather.WeatherConditions[(int)mPreviousWeather];
		}

		/// <summary>
		/// Throws for an unknown id rather than returning null.
		/// </summary>
		public VisualSetup getVisualSetup(String id)
		{
			int visualSetupCount = mTerrainParameters.VisualParameters.Setups.Length;
			for (int i = 0; i < visualSetupCount; ++i)
			{
				if (mTerrainParameters.VisualParameters.Setups[i].Id == id)
				{
					return mTerrainParameters.VisualParameters.Setups[i];
				}
			}
			
			throw new Exception("Could not find visual setup with id: " + id);
		}
		
		
		public Vector3 getTerrainSize()
		{
			// Per-chunk size times chunks per side on every axis: a chunk size of (256, 200, 256)
			// with 4 chunks gives (1024, 800, 1024).
			return mTerrainParameters.Main.ChunkSize * mTerrainParameters.Main.Chunks;
		}
		
		public Int32 getHeightMapSize()
		{
			return mTerrainParameters.getHeightmapSize();
		}

		/// <summary>
		/// A radius of -1 derives the footprint from the bounds: the larger horizontal extent plus
		/// 1 becomes the radius, and the x over z extent becomes the ellipse ratio. Extents of (4,
		/// 2) give radius 5 and ratio 2, while a supplied radius keeps ratio 1. Details and small
		/// trees are cleared one unit further out than the foundation.
		/// </summary>
		public void addFoundations(
			Bounds bounds, TerrainTexture terrainTexture = TerrainTexture.Dirt,
			bool flatten = true, float radius = -1.0f)
		{
			float ratio = 1.0f;
			if (radius == -1.0f)
			{
				radius =
					Mathf.Max(bounds.extents.x, bounds.extents.z) +
					1.0f;
				ratio = bounds.extents.x / bounds.extents.z;
			}

			// Flattening changes the ground under the bounds, so entity nodes there are snapped to
			// the new height.
			if (flatten)
			{
				mTerrainObjectHelper.flatten(bounds);
				EntityManager.CurrentInstance.snapNodesToTerrain(bounds);
			}

			mTerrainObjectHelper.addCircularFoundations(bounds.center, radius,
				ratio, terrainTexture);
			mTerrainObjectHelper.removeDetails(
				bounds.center, radius + 1.0f);
			mTerrainObjectHelper.removeSmallTrees(
				bounds.center, radius + 1.0f,
				mTreeModelHelper);
		}

		/// <summary>
		/// Always derives radius and ratio from the bounds, as addFoundations does when given -1,
		/// and hands the generated terrain to the helper.
		/// </summary>
		public void removeFoundations(Bounds bounds)
		{
			float radius =
				Mathf.Max(bounds.extents.x, bounds.extents.z) +
				1.0f;
			mTerrainObjectHelper.removeCircularFoundations(
				bounds.center, radius, bounds.extents.x / bounds.extents.z, mGeneratedTerrain);
		}
		
		/// <summary>
		/// Sets the detail density at the referenced cell to 0; addDetails sets it to 1, and
		/// anyDetails tests for more than 0.
		/// </summary>
		public void removeDetails(DetailRef detailRef)
		{
			mTerrainObjectHelper.setDetail(
				detailRef, 0);
		}

		public Boolean anyDetails(DetailRef detailRef)
		{
			return mTerrainObjectHelper.getDetail(detailRef) > 0;
		}

		public void addDetails(DetailRef detailRef)
		{
			mTerrainObjectHelper.setDetail(
				detailRef, 1);
		}
		
		public TreeRef treeCast(Ray ray)
		{
			return mTerrainObjectHelper.treeCast(ray, mTreeModelHelper);
		}
		
		public Boolean treeIntersection(Bounds bounds)
		{
			return mTerrainObjectHelper.treeIntersection(bounds, mTreeModelHelper);
		}
				
		public DetailRef detailCast(Ray ray)
		{
			return mTerrainObjectHelper.detailCast(ray);
		}
				
		/// <summary>
		/// Casts straight down from 100 units above the position to find the mineable beneath it.
		/// </summary>
		public MinableRef findMinable(Vector3 position)
		{
			return mPropModelHelper.minableCast(new Ray(
					position + Constants.Vector3Up * 100.0f, Constants.Vector3Down));
		}
		
		public List<MinableRef> findMinables(
				Vector3 position, float radius, String resourceId)
		{
			return mPropModelHelper.findMinables(position, radius, resourceId);
		}
		
		public MinableRef minableCast(Ray ray)
		{
			return mPropModelHelper.minableCast(ray);
		}
		
		public Int32 getMinableCount()
		{
			return mPropModelHelper.getMinables().Count;
		}
		
		public Minable getMinable(Int32 index)
		{
			return mPropModelHelper.getMinable(index);
		}
		
		public TreeRef plantTree(Vector3 worldPosition, Int32 prototypeIndex,
			float scale, float rotation)
		{
			return mTerrainObjectHelper.addTree(
				worldPosition, prototypeIndex, scale, rotation, true);
		}

		public void removeTree(TreeRef treeRef)
		{
			mTerrainObjectHelper.removeTree(treeRef);
		}

		/// <summary>
		/// Removes only the first regrowth entry whose tree matches.
		/// </summary>
		private void removeCutTree(TreeRef treeRef)
		{
			for (int i = 0; i < mSaveState.CutTrees.Count; ++i)
			{
				if (treeRef.isEquivalent(mSaveState.CutTrees[i].getTree()))
				{
					mSaveState.CutTrees.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Removes the tree, drops any older regrowth entry for it and records a new one. A
		/// harvested record is matched by either its original or its swapper tree.
		/// </summary>
		public void cutDownTree(TreeRef tree, float regrowthTime)
		{
			mTerrainObjectHelper.removeTree(tree);
			removeCutTree(tree);
			
			int harvestedTreeIndex = findTreeIndex(mSaveState.HarvestedTrees, tree);
			if (harvestedTreeIndex >= 0)
			{
				// harvested trees get serialized the swapper tree insidad of the original one
				tree = mSaveState.HarvestedTrees[harvestedTreeIndex].getOriginalTree();
				mSaveState.HarvestedTrees.RemoveAt(harvestedTreeIndex);
			}

			mSaveState.CutTrees.Add(new TreeRegrowthData(tree, regrowthTime));
		}

		public void removeHarvestedTree(TreeRef tree)
		{
			int index = findTreeIndex(mSaveState.HarvestedTrees, tree);
			if (index >= 0)
			{
				mSaveState.HarvestedTrees.RemoveAt(index);
			}
		}

		/// <summary>
		/// With a young model, a young tree is spawned and linked to the regrowth entry. Without
		/// one nothing is spawned, and growCutTree grows the original tree directly.
		/// </summary>
		public void respawnCutTree(int cutTreeIndex)
		{
			TreeRegrowthData cutTree = mSaveState.CutTrees[cutTreeIndex];
			TreeRef tree = cutTree.getTree();

            int youngTreeIndex = mTreeModelHelper.
                getTreeModel(tree.getTreePrototypeIndex()).getYoungIndex();

			if (youngTreeIndex != -1)
			{
				TreeRef youngTree = mTerrainObjectHelper.respawnCutTree(tree, youngTreeIndex);
				cutTree.setYoungTree(youngTree);
			}
		}

		/// <summary>
		/// Works in two phases. A linked young tree grows until its size reaches 0.5; then it is
		/// removed, and growTree is called on the original with 0.5. After that, the original grows
		/// until it reaches its original height and the entry is removed. Removal shifts later
		/// entries down by one, so a caller looping by index must recheck the same index.
		/// </summary>
		public void growCutTree(int cutTreeIndex, float amount)
		{
			TreeRegrowthData cutTree = mSaveState.CutTrees[cutTreeIndex];
			TreeRef tree = cutTree.getTree();
			TreeRef youngTree = cutTree.getYoungTree();
			if (youngTree != null)
			{
				float treeSize = mTerrainObjectHelper.growTree(youngTree, amount);
				if (treeSize >= 0.5f)
				{
					cutTree.setYoungTree(null);
					mTerrainObjectHelper.removeTree(youngTree);
					mTerrainObjectHelper.growTree(
						tree, 0.5f);
				}
			}
			else
			{
				float treeSize = mTerrainObjectHelper.growTree(tree, amount);
				if (treeSize >= mTerrainObjectHelper.getOriginalTreeHeight(tree))
				{
					mSaveState.CutTrees.RemoveAt(cutTreeIndex);
				}
			}
		}

		/// <summary>
		/// Removing a young tree resets its regrowth entry instead of deleting it, and any
		/// harvested record for the tree is dropped.
		/// </summary>
		public void onSmallTreeRemoved(TreeRef tree)
		{
			for (int i = 0; i < mSaveState.CutTrees.Count; ++i)
			{
				TreeRef youngTree = mSaveState.CutTrees[i].getYoungTree();
				if (youngTree != null && youngTree.isEquivalent(tree))
				{
					mSaveState.CutTrees[i].resetGrowthData();
				}
			}

			int harvestedTreeIndex = findTreeIndex(mSaveState.HarvestedTrees, tree);
			if (harvestedTreeIndex >= 0)
			{
				mSaveState.HarvestedTrees.RemoveAt(harvestedTreeIndex);
			}
		}

		/// <summary>
		/// Matches an entry by either its young tree or its original tree.
		/// </summary>
		public TreeRegrowthData findGrowthData(TreeRef tree)
		{
			for (int i = 0; i < mSaveState.CutTrees.Count; ++i)
			{
				TreeRef youngTree = mSaveState.CutTrees[i].getYoungTree();
				if (youngTree != null && youngTree.isEquivalent(tree))
				{
					return mSaveState.CutTrees[i];
				}
				
				if (mSaveState.CutTrees[i].getTree().isEquivalent(tree))
				{
					return mSaveState.CutTrees[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Planted trees are removed without a harvested record, so only unplanted trees come back
		/// through restoreHarvestedTrees.
		/// </summary>
		public void harvestTree(TreeRef treeRef)
		{
			mTerrainObjectHelper.removeTree(treeRef);
			if (!mTerrainObjectHelper.treeIsPlanted(treeRef))
			{
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef));
			}
		}

		public float treeActionProgress(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeActionProgress(treeRef);
		}

		public void setTreeActionProgress(TreeRef treeRef, float progress)
		{
			mTerrainObjectHelper.setTreeActionProgress(treeRef, progress);
		}

		/// <summary>
		/// With a harvested model, the tree is swapped for it, both the original and the swapper
		/// are recorded, and the swapper is returned. Without one, the tree stays but loses its
		/// resources, only the original is recorded and null is returned.
		/// </summary>
		public TreeRef collectTree(TreeRef treeRef)
		{
			int harvestedIndex = mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).
				getHarvestedIndex();
			if (harvestedIndex != -1)
			{
				TreeRef swapperTree = mTerrainObjectHelper.swapTree(treeRef, harvestedIndex);
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef, swapperTree));

                return swapperTree;
            }
			else
			{
				mTerrainObjectHelper.setTreeResources(treeRef, false);
				mSaveState.HarvestedTrees.Add(new HarvestedTreeData(treeRef));
            }

            return null;
		}

		/// <summary>
		/// Swaps the tree for its prototype's diseased model and returns the new tree.
		/// </summary>
		public TreeRef diseaseTree(TreeRef treeRef)
		{
			int diseasedIndex = mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).
				getDiseasedIndex();
			return mTerrainObjectHelper.swapTree(treeRef, diseasedIndex);
		}

		/// <summary>
		/// Restores every harvested tree of the given prototype. Hidden originals (height scale 0)
		/// come back, and their swapper is removed with its action progress carried over. Visible
		/// ones get their resources back. Each handled entry is removed and the index stepped back,
		/// so the next entry, now shifted into place, is not skipped.
		/// </summary>
		public void restoreHarvestedTrees(int prototypeIndex)
		{
			for (int i = 0; i < mSaveState.HarvestedTrees.Count; ++i)
			{
				HarvestedTreeData harvestedTree = mSaveState.HarvestedTrees[i];
				TreeRef originalTree = harvestedTree.getOriginalTree();

				if (harvestedTree.getOriginalTree().getTreePrototypeIndex() == prototypeIndex)
				{
					// if the tree was collected we dont re-enable the resources as we do for 
					// harvested trees as well, the tree is simply restored
					if (getTreeInstance(harvestedTree.getOriginalTree()).heightScale == 0.0f)
					{
						mTerrainObjectHelper.restoreTree(originalTree);
						TreeRef swapperTree = harvestedTree.getSwapperTree();
						if (swapperTree != null)
						{
							mTerrainObjectHelper.removeTree(swapperTree);
							setTreeActionProgress(originalTree, treeActionProgress(swapperTree));
						}
					}
					else
					{
						mTerrainObjectHelper.setTreeResources(originalTree, true);
					}
					mSaveState.HarvestedTrees.RemoveAt(i);
					--i;
				}
			}
		}

		public Boolean hasHarvestedModel(int prototypeIndex)
		{
			return mTreeModelHelper.getTreeModel(prototypeIndex).getHarvestedIndex() != -1;
		}

		public Boolean treeIsRemoved(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeIsRemoved(treeRef);
		}

		public Boolean treeHasResources(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeHasResources(treeRef);
		}

		public Boolean treeIsFullyGrown(TreeRef treeRef)
		{
			return mTerrainObjectHelper.treeIsFullyGrown(treeRef);
		}

		public Int32 getTreePrototypeCount()
		{
			return mTerrainParameters.Trees.TreePrototypes.Length;
		}

		public TreePrototypeParameters getTreePrototype(Int32 index)
		{
			return mTerrainParameters.Trees.TreePrototypes[index];
		}
		
		public TreePrototypeParameters [] getTreePrototypes()
		{
			return mTerrainParameters.Trees.TreePrototypes;
		}
		
		/// <summary>
		/// Matches names without regard to case through ToLower, returning the first match or -1.
		/// </summary>
		public Int32 findTreePrototypeIndex(String id)
		{
			String lowerCaseId = id.ToLower();
			for (int i = 0; i < mTerrainParameters.Trees.TreePrototypes.Length; ++i)
			{
				if (mTerrainParameters.Trees.TreePrototypes[i].Name.ToLower() == lowerCaseId)
				{
					return i;
				}
			}
			
			return -1;
		}
		
		public TreeInstance getTreeInstance(TreeRef treeRef)
		{
			return mTerrainObjectHelper.getTreeInstance(treeRef);
		}

		public float getOriginalTreeHeight(TreeRef treeRef)
		{
			return mTerrainObjectHelper.getOriginalTreeHeight(treeRef);
		}

		public void setTreeScale(TreeRef treeRef, float widthScale, float heightScale)
		{
			mTerrainObjectHelper.setTreeScale(treeRef, widthScale, heightScale);
		}

		/// <summary>
		/// The instance's prototype index goes through its TreeModel's getIndex before indexing the
		/// parameter array, so the terrain prototype index and the parameters index can differ.
		/// </summary>
		public TreePrototypeParameters getTreePrototype(TreeRef treeRef)
		{
			return mTerrainParameters.Trees.TreePrototypes[
				mTreeModelHelper.getTreeModel(treeRef.getTreePrototypeIndex()).getIndex()];
		}

		public TreeModel getTreeModel(Int32 i)
		{
			return mTreeModelHelper.getTreeModel(i);
		}
		
		public Int32 getDetailPrototypeCount()
		{
			return mTerrainParameters.Details.DetailPrototypes.Length;
		}
		
		public DetailPrototypeParameters getDetailPrototype(Int32 layerIndex)
		{
			return mTerrainParameters.Details.DetailPrototypes[layerIndex];
		}
		
		public Int32 getDepositPrototypeCount()
		{
			return mTerrainParameters.Deposits.Prototypes.Length;
		}
		
		public DepositPrototypeParameters getDepositPrototype(Int32 i)
		{
			return mTerrainParameters.Deposits.Prototypes[i];
		}
		
		public Int32 getPropSetCount()
		{
			return mTerrainParameters.Props.PropSets.Length;
		}
		
		public PropSetParameters getPropSet(Int32 i)
		{
			return mTerrainParameters.Props.PropSets[i];
		}
		
		/// <summary>
		/// Collects every parameter entry similar to this tree's own, then searches nearby trees by
		/// those indices. isSimilar compares the tree's own entry with itself as well, so its own
		/// kind is included.
		/// </summary>
		public List<TreeRef> findSameNearbyTrees(TreeRef treeRef, float radius)
		{
			List<Int32> indices = new List<int>(16);
			
			TreePrototypeParameters treePrototype = mTerrainParameters.Trees.
				TreePrototypes[getTreeModel(treeRef.getTreePrototypeIndex()).getIndex()];
			
			for (Int32 i = 0; i < mTerrainParameters.Trees.TreePrototypes.Length; ++i)
			{
				if (isSimilar(mTerrainParameters.Trees.TreePrototypes[i], treePrototype))
				{
					indices.Add(i);
				}
			}
			
			return mTerrainObjectHelper.findNearbyTrees(
				treeRef.getPosition(), radius, indices.ToArray());
		}

		/// <summary>
		/// Any two cutting prototypes count as similar; otherwise both the production mode and the
		/// produced resources must be equal.
		/// </summary>
		private Boolean isSimilar(TreePrototypeParameters a, TreePrototypeParameters b)
		{
			if (a.GameplayParameters.ProductionMode == ProductionMode.Cutting &&
				b.GameplayParameters.ProductionMode == ProductionMode.Cutting)
			{
				return true;
			}
			
			return a.GameplayParameters.ProductionMode == b.GameplayParameters.ProductionMode &&
					a.GameplayParameters.ProducedResources ==
					b.GameplayParameters.ProducedResources;
		}

		public void removeTrees(Vector3 position, float radius)
		{
			mTerrainObjectHelper.removeTrees(position, radius);
		}

		public List<TreeRef> findWildPlantsAndTrees(
			Vector3 position, float radius, int [] treeIndices)
		{
			return mTerrainObjectHelper.findWildPlantsAndTrees(position, radius, treeIndices);
		}
				
		public List<TreeRef> findWildPlantsAndTrees(
			Vector3 position, float radius, int treeIndex)
		{
			return
				mTerrainObjectHelper.findWildPlantsAndTrees(position, radius, new int[] {treeIndex});
		}
		
		public List<TreeRef> findCuttableTrees(Vector3 position, float radius)
		{
			return mTerrainObjectHelper.findCuttableTrees(
				position, radius, mTreeModelHelper);
		}

		public List<DetailRef> findSameNearbyDetails(DetailRef detailRef, float radius)
		{
			return mTerrainObjectHelper.findSameNearbyDetails(detailRef, radius);
		}
		
		public List<DetailRef> findDetails(Vector3 position, float radius, Int32 detailIndex)
		{
			return mTerrainObjectHelper.findDetails(position, radius, detailIndex);
		}
		
		public Vector3 findNearestDetail(Vector3 position, float radius, Int32 detailIndex)
		{
			return mTerrainObjectHelper.findNearestDetail(position, radius, detailIndex);
		}

		/// <summary>
		/// Same 10%-of-height-minus-2 rule as the water plane, here taken from the chunk height: a
		/// chunk height of 200 gives 18.
		/// </summary>
		public float getWaterHeight()
		{
			return 0.1f * mTerrainParameters.Main.ChunkSize.y -
					2.0f;
		}
		
		public void setDetailDistance(float detailDistance)
		{
			mTerrainObjectHelper.setDetailDistance(detailDistance);
		}
		
		public void setDetailDensity(float detailDensity)
		{
			mTerrainObjectHelper.setDetailDensity(detailDensity);
		}

		/// <summary>
		/// Terrain width divided by the detail map resolution: 1024 over 512 gives cells of 2
		/// units.
		/// </summary>
		public float getDetailCellSize()
		{
			return mTerrainParameters.Main.getTerrainSize().x /
					mTerrainParameters.getDetailSize();
		}

		public SeasonDefinition getCurrentSeason()
		{
			return mSeason;
		}

		/// <summary>
		/// Pulls the current tree, mineable and detail changes into the save state, plus the active
		/// setup and season ids, before writing. The loading stages of a later load can then
		/// reapply them.
		/// </summary>
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			mSaveState.ModifiedTreeInstances = mTerrainObjectHelper.getModifiedTreeInstances();
			mSaveState.ModifiedMineables = mPropModelHelper.getModifiedMinables();
			mSaveState.Layers = mTerrainObjectHelper.getDetailLayers(
				mTerrainParameters);
			mSaveState.VisualSetupId = mVisualSetup.Id;
			mSaveState.SeasonId = mSeason.Id;
			
			serializer.serialize(mSaveState, serializerState);
		}

		/// <summary>
		/// Fills the save state only; the loading stages apply it, so this has to run before
		/// loading starts.
		/// </summary>
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}
		
		/// <summary>
		/// Collects the tree parameters whose cultivation tech id equals the given one, in
		/// prototype order.
		/// </summary>
		public TreePrototypeParameters[] findDependentTrees(string cultivationTechId)
		{
			List<TreePrototypeParameters> dependentTreePrototypeParameters = new List<TreePrototypeParameters>();
			int prototypeCount = mTerrainParameters.Trees.TreePrototypes.Length;
			
			for(int i = 0; i < prototypeCount; i++)
			{
				if(mTerrainParameters.Trees.TreePrototypes[i].CultivationParameters.CultivationTech == cultivationTechId)
				{
					dependentTreePrototypeParameters.Add(mTerrainParameters.Trees.TreePrototypes[i]);
				}
			}
			return dependentTreePrototypeParameters.ToArray();
		}

		public void updateTerrainOclussion(Vector3 cameraPosition, Vector3 cameraDirection)
		{
			mTerrainObjectHelper.updateTerrainOclussion(cameraPosition, cameraDirection);
		}

		/// <summary>
		/// Maps world x and z to the nearest water map cell and clamps to the grid. With 256 cells
		/// over 1024 units, x 300 gives cell 75. Negative positions clamp to 0, and positions past
		/// the edge clamp to 255.
		/// </summary>
		public WaterData getWaterData(Vector3 position)
		{
			WaterData [,] waterDataMap = mGeneratedTerrain.getWaterDataMap();
			int count = waterDataMap.GetLength(0);
			Vector3 terrainSize = mTerrainParameters.Main.getTerrainSize();

			int x = Mathf.Clamp(
				Mathf.RoundToInt(position.x * count / terrainSize.x), 0,
				count - 1);
			int y = Mathf.Clamp(
				Mathf.RoundToInt(position.z * count / terrainSize.z), 0,
				count - 1);

			return waterDataMap[x, y];
		}

		public int getCutTreeCount()
		{
			return mSaveState.CutTrees.Count;
		}
		
		public TreeRegrowthData getCutTree(int i)
		{
			return mSaveState.CutTrees[i];
		}

		/// <summary>
		/// Applies the current weather at once. It creates the particle effect if none exists, sets
		/// the sky, ends the weather transition, and sets light intensity and sun reflection. At
		/// the end of a transition with a changed prefab, the effect already exists from the
		/// halfway swap.
		/// </summary>
		private bool initWeather()
		{
			if (mWeatherEffect == null)
			{
				mWeatherEffect = createWeatherEffect(mSaveState.Weather, out mWeatherEffectOriginalRate);
			}

			initSky();

			WeatherCondition condition = getWeatherCondition();

			setLightIntensity(
				condition.LightMultiplier, condition.SunReflectionFactor);

			return true;
		}

		/// <summary>
		/// Applies the saved wind at once and ends any wind transition. The strength comes from the
		/// WindStrenghts table by enum value and goes to the wind zone and the shaders, and the
		/// particle pitch follows the wind.
		/// </summary>
		private bool initWind()
		{
			mWindTransition = -1.0f;

			float windStrength = TerrainConstants.WindStrenghts[(int)mSaveState.Wind];

			mWindZone.windMain = windStrength;
			Shader.SetGlobalFloat(TerrainShaderIds.WindStrength, windStrength);

			if (mWeatherEffect != null)
			{
				Vector3 weatherEffectRotation = mWeatherEffect.transform.eulerAngles;
				weatherEffectRotation.x = getWindParticleAngle(mSaveState.Wind);
				mWeatherEffect.transform.eulerAngles = weatherEffectRotation;
			}

			return true;
		}

		/// <summary>
		/// Stores the outgoing weather and begins the sky blend from the current sky to the new
		/// condition's sky. It also snapshots the fog, so a fog transition runs alongside. The sky
		/// index is saved immediately, so a save during the blend holds the target sky.
		/// </summary>
		private void startWeatherTransition(Weather weather)
		{
			mPreviousWeather = mSaveState.Weather;
			mSaveState.Weather = weather;

			mEffectSwapDone = false;
			
			WeatherCondition condition = getWeatherCondition();
            mSkyHelper.setSkyTransitionInit(getSky(mSaveState.SkyIndex).Texture, 
				getSky(condition.SkyIndex).Texture);
			mSaveState.SkyIndex = condition.SkyIndex;
			
			mWeatherTransition = 0.0f;
			
			mPreviousRenderParameters =
				new RenderParameters(RenderSettings.fogColor, RenderSettings.fogDensity);
			mRenderParameterTransition = 0.0f;
		}

		/// <summary>
		/// Progress rises 0.125 per time unit, so the blend lasts eight units before initWeather
		/// applies the final state.
		/// </summary>
		private void updateWeatherTransition(float timeStep)
		{
			mWeatherTransition += timeStep * 0.125f;

			if (mWeatherTransition > 1.0f)
			{
				initWeather();
				mWeatherTransition = -1.0f;
			}
			else
			{
				updateWeatherInterpolation();
			}
		}

		/// <summary>
		/// When the effect prefab changes, the old effect fades out over the first quarter at rate
		/// 1 − 4t, half strength at t 0.125. It is replaced once past halfway, and the new one
		/// fades in as (t − 0.5) × 2, half strength at t 0.75. Light intensity and sun reflection
		/// blend over the whole transition.
		/// </summary>
		private void updateWeatherInterpolation()
		{
			mSkyHelper.setSkyTransition(mWeatherTransition);
			
			WeatherCondition oldWeatherCondition = getPreviousWeatherCondition();
			WeatherCondition newWeatherCondition = getWeatherCondition();

			if (newWeatherCondition.EffectPrefab != oldWeatherCondition.EffectPrefab)
			{
				if (mWeatherTransition > 0.5f)
				{
					if (!mEffectSwapDone)
					{
						UnityEngine.Object.Destroy(mWeatherEffect);
						mWeatherEffect = createWeatherEffect(mSaveState.Weather, out mWeatherEffectOriginalRate);
						mEffectSwapDone = true;
					}
					
					if (mWeatherEffect != null)
					{
						ParticleSystem particleSystem =
							mWeatherEffect.GetComponentInChildren<ParticleSystem>();
						ParticleSystem.EmissionModule psEmissionModule =
							particleSystem.emission;
						// mWeatherEffectOriginalRate now holds the new effect's rate, recorded
						// when it was created.
						psEmissionModule.rateOverTime = Mathf.Clamp01((mWeatherTransition - 0.5f) * 2) * mWeatherEffectOriginalRate;
					}
				}
				else
				{
					if (mWeatherEffect != null)
					{
						ParticleSystem particleSystem =
							mWeatherEffect.GetComponentInChildren<ParticleSystem>();
						ParticleSystem.EmissionModule psEmissionModule =
							particleSystem.emission;
						psEmissionModule.rateOverTime = Mathf.Clamp01(1.0f - mWeatherTransition * 4.0f) * mWeatherEffectOriginalRate;
					}
				}
			}
			
			float lightMultiplier =
				Mathf.Lerp(oldWeatherCondition.LightMultiplier ,
					newWeatherCondition.LightMultiplier, mWeatherTransition);

			float sunReflectionFactor = Mathf.Lerp(
				oldWeatherCondition.SunReflectionFactor,
				newWeatherCondition.SunReflectionFactor, mWeatherTransition);
			
			setLightIntensity(lightMultiplier, sunReflectionFactor);
		}

		private void setLightIntensity(float intensity, float sunReflectionFactor)
		{
			mLight.intensity = intensity;
			Shader.SetGlobalFloat(ShaderId.SunReflectionFactor, sunReflectionFactor);
		}

		/// <summary>
		/// Builds the effect from the prefab of the weather stored in the save state, parents it to
		/// the terrain and places it near the camera. It records the effect's constant emission
		/// rate and makes it collide with the water plane. Without a prefab it returns null with a
		/// rate of 0.
		/// </summary>
		private GameObject createWeatherEffect(Weather weather, out float emissionRate)
		{
			WeatherCondition weatherCondition = getWeatherCondition();
			GameObject effectPrefab = weatherCondition.EffectPrefab;
			if (effectPrefab != null)
			{
				GameObject weatherEffect = UnityEngine.Object.Instantiate(effectPrefab);
				weatherEffect.name = WeatherEffectObjectName + " " + mSaveState.Weather;
				weatherEffect.transform.parent = mTerrainObject.transform;
				updateWeatherEffectPosition(weatherEffect);

				ParticleSystem particleSystem =
					weatherEffect.GetComponentInChildren<ParticleSystem>();

				emissionRate = particleSystem.emission.rateOverTime.constant;
				particleSystem.collision.SetPlane(0, mParticleCollisionPlane.transform);

				return weatherEffect;
			}

			emissionRate = 0;
			return null;
		}

		/// <summary>
		/// Stores the outgoing wind and starts the blend at 0.
		/// </summary>
		private void startWindTransition(Wind wind)
		{
			mPreviousWind = mSaveState.Wind;
			mSaveState.Wind = wind;

			mWindTransition = 0.0f;
		}

		private void updateWindTransition(float timeStep)
		{
			mWindTransition += timeStep * 0.125f;

			if (mWindTransition > 1.0f)
			{
				initWind();
				mWindTransition = -1.0f;
			}
			else
			{
				updateWindInterpolation();
			}
		}

		/// <summary>
		/// Blends the wind zone strength, the shader wind value and the particle pitch from the
		/// previous wind to the current one.
		/// </summary>
		private void updateWindInterpolation()
		{
			float currentWindStrength = Mathf.Lerp(
				getWindStrength(mPreviousWind), getWindStrength(mSaveState.Wind),
				mWindTransition);

			mWindZone.windMain = currentWindStrength;
			Shader.SetGlobalFloat(TerrainShaderIds.WindStrength, currentWindStrength);

			if (mWeatherEffect != null)
			{
				float currentWindParticleAngle = Mathf.Lerp(
					getWindParticleAngle(mPreviousWind), getWindParticleAngle(mSaveState.Wind),
					mWindTransition);

				Vector3 weatherEffectRotation = mWeatherEffect.transform.eulerAngles;
				weatherEffectRotation.x = currentWindParticleAngle;
				mWeatherEffect.transform.eulerAngles = weatherEffectRotation;
			}
		}

		/// <summary>
		/// Particle pitch tilts 20 degrees per wind enum step: index 0 gives 0, and index 3 gives
		/// -60.
		/// </summary>
		private float getWindParticleAngle(Wind wind)
		{
			return -(int)wind * 20.0f;
		}

		private float getWindStrength(Wind wind)
		{
			return TerrainConstants.WindStrenghts[(int)wind];
		}
		
		#region visual setup initialization and transition
		/// <summary>
		/// Applies the whole current setup at once: light, sky gradient, the camera's GlobalFog
		/// when present, each helper's season properties and the sky texture. Runs at load and at
		/// the end of each setup transition.
		/// </summary>
		private bool initVisualSetup()
		{
			initLightParameters();

			Shader.SetGlobalVector(
				TerrainShaderIds.SkyColor, mVisualSetup.SkyColor);
			Shader.SetGlobalFloat(
				TerrainShaderIds.GradientFactor, mVisualSetup.GradientFactor);
			Shader.SetGlobalFloat(
				TerrainShaderIds.GradientOffset, mVisualSetup.GradientOffset);

			GlobalFog globalFog =
				GameCamera.CurrentInstance.getCameraObject().GetComponent<GlobalFog>();
			if (globalFog != null)
			{
				globalFog.height = mVisualSetup.ScatteringHeight;
				globalFog.excludeFarPixels = mVisualSetup.ScatteringExcludeFarPixels;
			}

			mTerrainObjectHelper.setSeasonProperties(mVisualSetup);
			mTreeModelHelper.setVariationProperties(mVisualSetup);
			mPropModelHelper.setVariationProperties(mVisualSetup.PropVariationIndex);
			mDetailHelper.setSeasonParamaters(mVisualSetup);
			mSkyHelper.setSky(getSky(mSaveState.SkyIndex).Texture);

			return true;
		}

		/// <summary>
		/// Makes the current setup the previous one and starts blending toward the new one, telling
		/// each helper both ends. It snapshots fog so the fog transition runs alongside.
		/// mVisualSetup must already be set, which createTerrainAssetsStart does.
		/// </summary>
		private void startVisualSetupTransition(String setupId)
		{
			mPreviousVisualSetup = mVisualSetup;
			mVisualSetup = getVisualSetup(setupId);
			mVisualSetupTransition = 0.0f;
			mSplatPrototypesUpdated = false;
			
			mTerrainObjectHelper.setInitialTransitionProperties(mPreviousVisualSetup, mVisualSetup);
			mTreeModelHelper.setInitialTransitionProperties(mPreviousVisualSetup, mVisualSetup);
			mPropModelHelper.setInitialTransitionProperties(
				mPreviousVisualSetup.PropVariationIndex, mVisualSetup.PropVariationIndex);

			mPreviousRenderParameters =
				new RenderParameters(RenderSettings.fogColor, RenderSettings.fogDensity);
			mRenderParameterTransition = 0.0f;
		}
		
		/// <summary>
		/// Eight time units at 0.125 per unit, then initVisualSetup applies the target exactly.
		/// </summary>
		private void updateVisualSetupTransition(float timeStep)
		{
			mVisualSetupTransition += timeStep * 0.125f;

			if (mVisualSetupTransition > 1.0f)
			{
				initVisualSetup();
				mVisualSetupTransition = -1.0f;
			}
			else
			{
				updateVisualSetupInterpolation();
			}
			
		}
		
		/// <summary>
		/// Past halfway, the terrain's splat prototypes switch to the new setup once, with the
		/// previous setup's textures passed as transition textures. Every other value is blended by
		/// the transition progress on each step.
		/// </summary>
		private void updateVisualSetupInterpolation()
		{
			if (mVisualSetupTransition > 0.5f && !mSplatPrototypesUpdated)
			{
				mSplatPrototypesUpdated = true;
				mTerrainObjectHelper.updateSplatPrototypes(mVisualSetup);
				mTerrainObjectHelper.setTransitionTextures(mPreviousVisualSetup);
			}
			
			mTerrainObjectHelper.setTransitionParameters(
				mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition);

			mDetailHelper.setTransitionParameters(
				mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition);
			
			mLight.gameObject.transform.rotation = Quaternion.Euler(Mathf.Lerp(
				mPreviousVisualSetup.LightAngle, mVisualSetup.LightAngle, mVisualSetupTransition) *
                    mEnvironment.SunAngleFactor, 
				0.0f, 0.0f);
			mLight.color = Color.Lerp(mPreviousVisualSetup.LightColor,
				mVisualSetup.LightColor, mVisualSetupTransition);
			mLight.shadowStrength = mTerrainParameters.VisualParameters.ShadowStrenght;
			RenderSettings.ambientLight = Color.Lerp(mPreviousVisualSetup.LightAmbient,
				mVisualSetup.LightAmbient, mVisualSetupTransition);

			Color skyColor = Color.Lerp(
				mPreviousVisualSetup.SkyColor, mVisualSetup.SkyColor,
				mVisualSetupTransition);
			Shader.SetGlobalVector(TerrainShaderIds.SkyColor, skyColor);

			float gradientFactor = Mathf.Lerp(
				mPreviousVisualSetup.GradientFactor, mVisualSetup.GradientFactor,
				mVisualSetupTransition);
			Shader.SetGlobalFloat(TerrainShaderIds.GradientFactor, gradientFactor);

			float gradientOffset = Mathf.Lerp(
				mPreviousVisualSetup.GradientOffset, mVisualSetup.GradientOffset,
				mVisualSetupTransition);
			Shader.SetGlobalFloat(TerrainShaderIds.GradientOffset, gradientOffset);
			
			GlobalFog globalFog =
				GameCamera.CurrentInstance.getCameraObject().GetComponent<GlobalFog>();
			globalFog.height = Mathf.Lerp(
				mPreviousVisualSetup.ScatteringHeight, mVisualSetup.ScatteringHeight,
				mVisualSetupTransition);
			globalFog.excludeFarPixels = Mathf.Lerp(
				mPreviousVisualSetup.ScatteringExcludeFarPixels,
				mVisualSetup.ScatteringExcludeFarPixels,
				mVisualSetupTransition);

			mTreeModelHelper.setTransitionProperties(
				mPreviousVisualSetup, mVisualSetup, mVisualSetupTransition);
			mPropModelHelper.setTransitionProperties(mVisualSetupTransition);
		}
		#endregion

		public List<BankDefinition> getBanks()
		{
			return mGeneratedTerrain.getBanks();
		}

		public void setPropNodesActive(GameObject propObject, bool active)
		{
			mPropModelHelper.setPropNodesActive(propObject, active);
		}

		/// <summary>
		/// Matches a record by its original tree or, when present, its swapper tree, returning the
		/// first matching index or -1.
		/// </summary>
		public int findTreeIndex(List<HarvestedTreeData> list, TreeRef treeRef)
		{
			int size = list.Count;
			
			for (int i = 0; i < size; ++i)
			{
				HarvestedTreeData harvestedTreeData = list[i];

				if (harvestedTreeData.getOriginalTree().isEquivalent(treeRef))
				{
					return i;
				}
				
				if (harvestedTreeData.getSwapperTree() != null &&
				    harvestedTreeData.getSwapperTree().isEquivalent(treeRef))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Resolves a harvested or swapper tree to its original, or null if no record matches.
		/// </summary>
		public TreeRef findOriginalTree(TreeRef tree)
		{
			int index = findTreeIndex(mSaveState.HarvestedTrees, tree);
			if (index >= 0)
			{
				return mSaveState.HarvestedTrees[index].getOriginalTree();
			}

			return null;
		}

		public TreeRef findTree(Vector2i chunkIndex, int instanceIndex)
		{
			return mTerrainObjectHelper.findTree(chunkIndex, instanceIndex);
		}
	}
}
