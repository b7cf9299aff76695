/*
 * Runs the in-game calendar and everything tied to it: time of year, season changes, weather,
 * wind, temperature, ambient and water sounds, tree regrowth, and the yearly return of harvested
 * tree resources and terrain details. fixedUpdate advances the time of year, wraps it at the
 * year's end, detects a season change by comparing the terrain manager's season id with the saved
 * one, steps the temperature, and drives the shader transition and the water sound. tick does the
 * slower work: restoring tree resources, rolling weather, refreshing the ambient loop and
 * regrowing cut trees. Every persisted value lives in the nested SaveState, which serialize and
 * deserialize pass as one object.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class SeasonManager : TransientSingleton<SeasonManager>, SelfSerializable
    {
        /// <summary>
        /// Ambient loop now playing. A new choice is compared against it so the loop restarts only
        /// when the choice changes.
        /// </summary>
        private SfxDefinitionAmbient mAmbientSound;
        private SfxDefinitionAmbient mWaterSound;
        /// <summary>
        /// Built in init from the tree prototypes. Entry i pairs with SaveState.PendingEvents[i],
        /// so both arrays must keep the same length and order.
        /// </summary>
        private RestoreHarvestedTreeEvent[] mTreeResourceEvents;
        /// <summary>
        /// Remaining shader transition, running from 1 down to 0. onVisualSetupChange sets it and
        /// updateEntityShaders consumes it.
        /// </summary>
        private float mTransitionLeft;
        private string mTemperatureString;
        private string mSeasonName;

        /// <summary>
        /// Range mapped onto the temperature bar: -10 gives ratio 0, 30 gives 1 and 10 gives 0.5.
        /// </summary>
        private const float MinBarTemperature = -10.0f;
        private const float MaxBarTemperature = 30.0f;
        /// <summary>
        /// Countdown length between weather rolls, in the same units as tick's timeStep.
        /// </summary>
        private const float WeatherDecisionInterval = 200.0f;
        private const float TemperatureTargetSpeed = 0.1f;
        /// <summary>
        /// At most this many harvested details are put back at each season start.
        /// </summary>
        private const int RestoredDetailsPerSeason = 20;
        private const float DetailRespawnStructureDistance = 20.0f;
        private const float TreeStructureRegrowthDistance = 5.0f;

        // Timing.
        private PerformanceTimer mFixedUpdateTimer = new PerformanceTimer("SeasonManager.update()", 1);
        private PerformanceTimer mTickTimer = new PerformanceTimer("SeasonManager.tick()", 1);

        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// -1 means no sound slot is held.
        /// </summary>
        private int mAmbientSoundSlot = -1;
        private int mWaterSoundSlot = -1;
        /// <summary>
        /// int.MaxValue makes the first getTemperatureString call build the text.
        /// </summary>
        private int mPreviousTemperature = int.MaxValue;

        public SeasonManager()
        {
        }

        public void initState(StartingConditions startingConditions)
        {
            if (startingConditions.SeasonId != null)
            {
                FloatRange timeRange = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(startingConditions.SeasonId);

                // Starts the calendar at the beginning of the requested season. A null SeasonId
                // keeps the SaveState default of 0.
                mSaveState.TimeOfYear = timeRange.Min;
            }
        }

        public void init()
        {
            // Must run before any tick, because updateRespawnTreeResources indexes both the event
            // array and the flags created here.
            generateTreeResourceEvents();

            // Calculate season name.
            SeasonDefinition season = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();
            if (season != null)
            {
                // Outside init, mSeasonName is set only when fixedUpdate sees a season change.
                mSeasonName = StringList.get("season_" + Util.camelCaseToLowerCase(season.Id));
            }

            // Update the static shader.
            TransientSingleton<EntityManager>.CurrentInstance.setStaticShader((TextureSet)TransientSingleton<TerrainManager>.CurrentInstance.getVisualSetup().PropVariationIndex);
        }

        /// <summary>
        /// timeStep advances the calendar and the temperature, while unscaledTimeStep drives the
        /// shader transition.
        /// </summary>
        public void fixedUpdate(float timeStep, float unscaledTimeStep, int frameIndex)
        {
            mFixedUpdateTimer.startSample();

            // One full year spans 4800 of timeStep; e.g. a step of 0.02 adds about 0.0000042.
            mSaveState.TimeOfYear += timeStep / 4800.0f;

            if (mSaveState.TimeOfYear >= 1.0f)
            {
                // Wraps to exactly 0 rather than keeping the overshoot, then onYearStart re-arms
                // the tree events.
                mSaveState.TimeOfYear = 0;
                onYearStart();
            }

            SeasonDefinition seasonDefinition = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();
            string seasonName = seasonDefinition.Id;

            // Onseasonstart callback...
            if (seasonName != mSaveState.PreviousSeasonId)
            {
                // On the first call of a fresh game PreviousSeasonId is null, so onSeasonStart
                // also fires for the opening season, with null passed to getSeason for the
                // previous one.
                onSeasonStart(seasonDefinition, TransientSingleton<TerrainManager>.CurrentInstance.getSeason(mSaveState.PreviousSeasonId));

                mSaveState.PreviousSeasonId = seasonName;
                mSeasonName = StringList.get("season_" + Util.camelCaseToLowerCase(seasonName));
            }

            // Update temperature
            updateTemperature(timeStep);

            updateEntityShaders(unscaledTimeStep, frameIndex);

            updateWaterSound();

            mFixedUpdateTimer.stopSample();
        }

        /// <summary>
        /// Receives its own timeStep, separate from fixedUpdate; it drives the weather countdown
        /// and tree regrowth.
        /// </summary>
        public void tick(float timeStep)
        {
            mTickTimer.startSample();

            updateRespawnTreeResources();

            updateWeather(timeStep);

            updateAmbientSound();

            updateTreeRegrowth(timeStep);

            mTickTimer.stopSample();
        }

        public void update(float timeStep)
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
        }

        public void updateEntityShaders(float timeStep, int frameIndex)
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
            VisualSetup visualSetup = tm.getVisualSetup();

            if (mTransitionLeft > 0)
            {
                // At 0.125 per unit of unscaled step, a full transition from 1 to 0 takes 8 units,
                // and setTransition receives the progress 1 - remaining.
                mTransitionLeft -= timeStep * 0.125f;
                TransientSingleton<EntityManager>.CurrentInstance.setTransition(1.0f - mTransitionLeft, frameIndex);

                if (mTransitionLeft <= 0)
                {
                    // Once the transition ends, the static shader for the current prop variation
                    // replaces the transition shader.
                    TransientSingleton<EntityManager>.CurrentInstance.setStaticShader((TextureSet)visualSetup.PropVariationIndex);
                }
            }
        }

        public void onVisualSetupChange(TextureSet textureSet)
        {
            // Transition to the new visual setup.
            if (textureSet != mSaveState.PreviousTextureSet || textureSet == TextureSet.Snow)
            {
                if (TransientSingleton<EntityManager>.CurrentInstance.setTransitionShader(textureSet))
                {
                    mTransitionLeft = 1.0f;
                }
            }

            // Saved even when no transition started, so the next call compares against this set.
            mSaveState.PreviousTextureSet = textureSet;
        }


        public void setWeather(Weather weather)
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
            tm.setWeather(weather);

            // Re-chooses the ambient loop at once rather than waiting for the next tick.
            updateAmbientSound();
        }

        public void setWind(Wind wind)
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
            tm.setWind(wind);

            updateAmbientSound();
        }

        private void updateWeather(float timeStep)
        {
            if (TransientSingleton<DisasterManager>.CurrentInstance.isDisasterActive())
            {
                // During a disaster the countdown is held at the full interval and the temperature
                // target is not re-rolled.
                mSaveState.TimeToWeatherDecision = WeatherDecisionInterval;
            }
            else
            {
                TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;

                float progress = getSeasonProgress();

                // Weather is rolled only in the middle 90% of a season. In the last 5% snow is
                // turned to sunny, and in the first 5% the weather is left as it is.
                if (progress > 0.05f && progress < 0.95f)
                {
                    mSaveState.TimeToWeatherDecision -= timeStep;

                    if (mSaveState.TimeToWeatherDecision < 0.0f)
                    {
                        // Adding rather than resetting keeps the overshoot, e.g. -3 becomes 197.
                        mSaveState.TimeToWeatherDecision += WeatherDecisionInterval;

                        SeasonDefinition season = tm.getSeasonDefinition();

                        Weather newWeather = Weather.Sunny;

                        if (RandomGenerator.Instance.randomBool(season.PrecipitationChance))
                        {
                            // Snow needs a temperature below zero and a season with a snow setup;
                            // otherwise precipitation is rain.
                            if (mSaveState.Temperature < 0.0f && season.SnowSetupId != null)
                            {
                                newWeather = Weather.Snowy;
                            }
                            else
                            {
                                newWeather = Weather.Rainy;
                            }
                        }

                        tm.setWeather(newWeather);

                        Wind newWind = Wind.Calm;

                        // Two separate rolls: windy is tried first and very windy only if that
                        // fails, so very windy's chance is (1 - WindyChance) × VeryWindyChance,
                        // e.g. 0.3 and 0.5 give 0.35.
                        if (RandomGenerator.Instance.range(0.0f, 1.0f) <= season.WindyChance)
                        {
                            newWind = Wind.Windy;
                        }
                        else if (RandomGenerator.Instance.range(0.0f, 1.0f) <= season.VeryWindyChance)
                        {
                            newWind = Wind.VeryWindy;
                        }

                        tm.setWind(newWind);
                    }
                }
                else if (progress >= 0.95f)
                {
                    if (tm.getWeather() == Weather.Snowy)
                    {
                        tm.setWeather(Weather.Sunny);
                    }
                }

                // The target is re-rolled on every tick outside disasters, not only when the
                // weather is rolled.
                updateTemperatureTarget();
            }
        }

        private void updateAmbientSound()
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;

            SfxDefinitionAmbient ambientSound = getAmbientSound(tm.getWeather(), tm.getWind());
            // A null choice leaves the current loop playing.
            if (ambientSound != mAmbientSound && ambientSound != null)
            {
                if (mAmbientSoundSlot != -1)
                {
                    // The old loop fades out over 8 while the new one fades in over the same time.
                    Singleton<SfxPlayer>.Instance.stop(mAmbientSoundSlot, AudioFlags.Fade, 8.0f);
                }

                mAmbientSound = ambientSound;
                mAmbientSoundSlot = Singleton<SfxPlayer>.Instance.play2D(ambientSound, AudioFlags.Loop | AudioFlags.Fade, 8.0f);
            }

            if (mAmbientSoundSlot != -1)
            {
                // Volume is re-applied on every call from the camera's height above the water.
                Singleton<SfxPlayer>.Instance.setVolume(mAmbientSoundSlot, getHeightVolumeFactor(mAmbientSound));
            }
        }

        private void updateTreeRegrowth(float timeStep)
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
            EntityManager em = TransientSingleton<EntityManager>.CurrentInstance;

            for (int i = 0; i < tm.getCutTreeCount(); i++)
            {
                TreeRegrowthData growthData = tm.getCutTree(i);

                if (growthData.isPending())
                {
                    // When update returns true the wait is over: the tree respawns if clear of
                    // structures and plants, otherwise its growth data is reset and it waits
                    // again.
                    if (growthData.update(timeStep))
                    {
                        if (isFarFromStructure(growthData))
                        {
                            tm.respawnCutTree(i);
                        }
                        else
                        {
                            growthData.resetGrowthData();
                        }
                    }
                }
                else
                {
                    // Entries that are not pending grow by timeStep divided by the full regrowth
                    // time on each tick.
                    tm.growCutTree(i, timeStep / GameplayConstants.TreeRegrowthTime);
                }
            }
        }

        private bool isFarFromStructure(TreeRegrowthData tree)
        {
            Vector3 position = tree.getTree().getPosition();

            Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Structure>(position);
            if (structure != null)
            {
                // Clearance grows with the structure's size, 5 plus its max half size, e.g. 5 + 3
                // = 8.
                float bound = TreeStructureRegrowthDistance + structure.getMaxHalfSize();

                if ((structure.getPosition() - position).magnitude < bound)
                {
                    return false;
                }
            }

            // Only the nearest structure and the nearest plant are checked; being inside either
            // bound blocks regrowth.
            Plant plant = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Plant>(position);
            if (plant != null)
            {
                float bound = TreeStructureRegrowthDistance + plant.getMaxHalfSize();
                if ((plant.getPosition() - position).magnitude < bound)
                {
                    return false;
                }
            }

            return true;
        }

        private void updateWaterSound()
        {
            Vector3 position = TransientSingleton<GameCamera>.CurrentInstance.getPosition();
            WaterData waterData = TransientSingleton<TerrainManager>.CurrentInstance.getWaterData(position);

            SfxDefinitionAmbient waterSound = null;

            // Any water sound other than river or lake leaves waterSound null, which stops the
            // water loop that is playing.
            switch (waterData.getWaterSound())
            {
                case WaterSound.River:
                    waterSound = AudioList<AudioListGameAmbient>.Instance.WaterRiver;
                    break;
                case WaterSound.Lake:
                    waterSound = AudioList<AudioListGameAmbient>.Instance.WaterLake;
                    break;
            }

            if (waterSound != mWaterSound)
            {
                if (mWaterSound != null)
                {
                    // Stopped without the fade flag and the slot released, unlike the ambient
                    // loop.
                    Singleton<SfxPlayer>.Instance.stop(mWaterSoundSlot, AudioFlags.None, 1.0f);
                    mWaterSoundSlot = -1;
                }

                if (waterSound != null)
                {
                    mWaterSoundSlot = Singleton<SfxPlayer>.Instance.play2D(waterSound, AudioFlags.Loop | AudioFlags.Fade, 1.0f);
                }

                mWaterSound = waterSound;
            }

            if (mWaterSoundSlot != -1)
            {
                // Final volume is the water's sound intensity times the height factor, clamped to
                // 0..1.
                Singleton<SfxPlayer>.Instance.setVolume(mWaterSoundSlot, Mathf.Clamp01(waterData.getSoundIntensity() * getHeightVolumeFactor(mWaterSound)));
            }
        }

        private float getHeightVolumeFactor(SfxDefinitionAmbient sound)
        {
            float heightFromWater = TransientSingleton<GameCamera>.CurrentInstance.getPosition().y - TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();
            // Full volume up to 10 above the water, then a linear blend that reaches
            // MaxHeightVolumeFactor at 27. E.g. at 18.5 above, the factor is 0.5, halfway between
            // 1 and the sound's max factor.
            float factor = Mathf.Clamp01((heightFromWater - 10.0f) / 17.0f);

            return Mathf.Lerp(1.0f, sound.MaxHeightVolumeFactor, factor);
        }

        public float getTimeOfYear()
        {
            return mSaveState.TimeOfYear;
        }

        public void setTimeOfYear(float timeOfYear)
        {
            // Values below 0 become 0, and 1 or above becomes 0.99999, keeping the time under the
            // point where fixedUpdate wraps the year.
            mSaveState.TimeOfYear = timeOfYear;
            if (mSaveState.TimeOfYear < 0)
            {
                mSaveState.TimeOfYear = 0;
            }

            if (mSaveState.TimeOfYear >= 1)
            {
                mSaveState.TimeOfYear = 0.99999f;
            }
        }

        public string getSeasonName()
        {
            return mSeasonName;
        }

        public string getSeasonId()
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;
            return tm.getSeasonDefinition().Id;
        }

        public float getSeasonProgress()
        {
            FloatRange timeRange = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(getSeasonId());

            // Position within the current season's time range, clamped to 0..1; e.g. a range of
            // 0.25–0.5 at time 0.3 gives 0.2.
            return Mathf.Clamp01(((getTimeOfYear() - timeRange.Min) / (timeRange.Max - timeRange.Min)));
        }


        public override void destroy()
        {
            base.destroy();
        }

        private void generateTreeResourceEvents()
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;

            List<RestoreHarvestedTreeEvent> treeResourceEvents = new List<RestoreHarvestedTreeEvent>();

            int treeCount = tm.getTreePrototypeCount();
            for (int i = 0; i < treeCount; i++)
            {
                TreePrototypeParameters treePrototype = tm.getTreePrototype(i);

                // Primary.
                addTreeEvents(i, treeResourceEvents, treePrototype.GameplayParameters);

                // Secondary.
                addTreeEvents(i, treeResourceEvents, treePrototype.SecondaryGameplayParameters);
            }

            // Events are stored prototype by prototype, primary before secondary, and only for
            // parameters that produce one; PendingEvents relies on this order.
            mTreeResourceEvents = treeResourceEvents.ToArray();

            // If there wasn't a state, then initialize it to a newly created state.
            if (mSaveState.PendingEvents == null)
            {
                // A fresh state marks every event pending. Flags already loaded are kept as they
                // are.
                mSaveState.PendingEvents = new bool[mTreeResourceEvents.Length];
                for (int i = 0; i < mSaveState.PendingEvents.Length; i++)
                {
                    mSaveState.PendingEvents[i] = true;
                }
            }
        }

        private void addTreeEvents(int prototypeIndex, List<RestoreHarvestedTreeEvent> treeResourceEvents, GameplayParameters gameplayParameters)
        {
            ProductionMode prodMode = gameplayParameters.ProductionMode;
            if (prodMode == ProductionMode.Collection || prodMode == ProductionMode.Harvesting)
            {
                float timeOfYear = 0.0f;
                // With no seasonal availability the event time is 0. Otherwise it sits just past
                // the season's end, e.g. a season ending at 0.75 restores at 0.775.
                if (gameplayParameters.SeasonalAvailability.Length > 0) // Won't return a max of 1.0, as this will cause Winter to instantly respawn.
                {
                    timeOfYear = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonTimeRange(gameplayParameters.SeasonalAvailability).Max + 0.025f;
                }

                treeResourceEvents.Add(new RestoreHarvestedTreeEvent(prototypeIndex, timeOfYear));
            }
        }

        public void updateRespawnTreeResources()
        {
            TerrainManager tm = TransientSingleton<TerrainManager>.CurrentInstance;

            for (int i = 0; i < mSaveState.PendingEvents.Length; i++)
            {
                if (mSaveState.PendingEvents[i])
                {
                    RestoreHarvestedTreeEvent treeResourceEvent = mTreeResourceEvents[i];

                    // Strict comparison, so an event at 0 fires once the time is above zero. Each
                    // event fires at most once per year until onYearStart re-arms it.
                    if (mSaveState.TimeOfYear > treeResourceEvent.getTimeOfYear())
                    {
                        tm.restoreHarvestedTrees(treeResourceEvent.getPrototypeIndex());

                        mSaveState.PendingEvents[i] = false;
                    }
                }
            }
        }

        public void onYearStart()
        {
            TransientSingleton<EntityManager>.CurrentInstance.yearTick();

            for (int i = 0; i < mSaveState.PendingEvents.Length; i++)
            {
                mSaveState.PendingEvents[i] = true;
            }

            // The knowledge entry is skipped when the year wraps with game time elapsed of 1 or
            // less.
            if (TransientSingleton<EventManager>.CurrentInstance.getGameTimeElapsed() > 1.0)
            {
                TransientSingleton<KnowledgeManager>.CurrentInstance.addKnowledge(
                        StringList.get("knowledge_winter_survived"),
                        1,
                        getSeasonIcon("winter"),
                        TransientSingleton<SettlementManager>.CurrentInstance.getSettlementPositon(),
                        MessageFlags.None
                );
            }
        }

        public void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
        {
            // Takes details from the front of the list, oldest first, up to 20 per season. Each
            // one is removed whether or not it is restored.
            for (int i = 0; i < RestoredDetailsPerSeason && mSaveState.HarvestedDetails.Count > 0; i++)
            {
                DetailRef detailRef = mSaveState.HarvestedDetails[0];
                Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Structure>(detailRef.getPosition());

                // Restored only when no structure exists or the nearest is strictly more than 20
                // away; a detail exactly 20 away is dropped.
                if (structure == null || (structure.getPosition() - detailRef.getPosition()).magnitude > DetailRespawnStructureDistance)
                {
                    TransientSingleton<TerrainManager>.CurrentInstance.addDetails(detailRef);
                }

                mSaveState.HarvestedDetails.RemoveAt(0);
            }

            // Update user interface.
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();

            // Notify entity manager
            TransientSingleton<EntityManager>.CurrentInstance.onSeasonStart(season, previousSeason);

            if (season.FishBoost > 0)
            {
                TransientSingleton<BankManager>.CurrentInstance.boostFish(season.FishBoost);
            }
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public SfxDefinitionAmbient getAmbientSound(Weather weather, Wind wind)
        {
            SfxDefinitionAmbient disasterSfx = TransientSingleton<DisasterManager>.CurrentInstance.getAmbientSound();
            if (disasterSfx != null)
            {
                return disasterSfx;
            }
            else if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientPrimalVision;
            }
            else if (wind >= Wind.VeryWindy && weather == Weather.Rainy)
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientRainyVeryWindy;
            }
            else if (wind >= Wind.Windy && weather == Weather.Rainy)
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientRainyWindy;
            }
            else if (weather == Weather.Rainy)
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientRainy;
            }
            else if (wind >= Wind.VeryWindy)
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientVeryWindy;
            }
            else if (wind >= Wind.Windy)
            {
                return AudioList<AudioListGameAmbient>.Instance.AmbientWindy;
            }

            return AudioList<AudioListGameAmbient>.Instance.AmbientCalm;
        }

        public float getTemperature()
        {
            return mSaveState.Temperature;
        }

        public void setTemperature(float temperature)
        {
            mSaveState.Temperature = temperature;
        }

        public float getTemperatureRatio()
        {
            // Not clamped, e.g. -20 gives -0.25 and 40 gives 1.25.
            return (mSaveState.Temperature - MinBarTemperature) / (MaxBarTemperature - MinBarTemperature);
        }

        public string getTemperatureString()
        {
            // The cast truncates toward zero, so 0.7 and -0.7 both become 0 and share one cached
            // string.
            int currentTemperature = (int)(mSaveState.Temperature);
            if (mPreviousTemperature != currentTemperature)
            {
                // Rebuilt only when the whole-degree value changes.
                mTemperatureString = ((int)mSaveState.Temperature) + StringList.get("celsius") + " / "
                    + ((int)(MathUtil.celsiusToFarenheight(mSaveState.Temperature)) + StringList.get("fahrenheit"));

                mPreviousTemperature = currentTemperature;
            }

            return mTemperatureString;
        }

        public Color getTemperatureColor()
        {
            // Bands: below 0, then below 10, then below 20, then everything else.
            if (mSaveState.Temperature < 0.0f)
            {
                return GuiSettings.Instance.BarNeutral;
            }
            else if (mSaveState.Temperature < 10.0f)
            {
                return GuiSettings.Instance.BarBlue;
            }
            else if (mSaveState.Temperature < 20.0f)
            {
                return GuiSettings.Instance.BarYellow;
            }

            return GuiSettings.Instance.BarOrange;
        }

        public void updateTemperature(float timeStep)
        {
            // Moves toward the target by at most 0.1 per unit of timeStep and never overshoots;
            // e.g. going from 10 to 15 takes 50 units.
            float diff = mSaveState.TemperatureTarget - mSaveState.Temperature;
            if (diff >= 0)
            {
                mSaveState.Temperature += Mathf.Min(diff, TemperatureTargetSpeed * timeStep);
            }
            else
            {
                mSaveState.Temperature += Mathf.Max(diff, -TemperatureTargetSpeed * timeStep);
            }
        }

        public void updateTemperatureTarget()
        {
            SeasonDefinition season = TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition();

            // The target is the mean of two draws from the season's range, so it leans toward the
            // middle; e.g. a range of 0 to 20 with draws of 4 and 16 gives 10.
            float minTemp = RandomGenerator.Instance.range(season.MinTemperature, season.MaxTemperature);
            float maxTemp = RandomGenerator.Instance.range(season.MinTemperature, season.MaxTemperature);

            mSaveState.TemperatureTarget = (minTemp + maxTemp) / 2;
        }

        // Details.
        public void harvestDetail(DetailRef detailRef)
        {
            TransientSingleton<TerrainManager>.CurrentInstance.removeDetails(detailRef);
            // Appended at the end, so onSeasonStart restores details in harvest order.
            mSaveState.HarvestedDetails.Add(detailRef);

            // Remove from selection.
            if (TransientSingleton<Selection>.CurrentInstance.isSelected(detailRef))
            {
                TransientSingleton<Selection>.CurrentInstance.remove(detailRef);
            }
        }

        public static Texture2D getSeasonIcon(string id)
        {
            return ResourceUtil.load<Texture2D>("Main/Icons/icon_season_" + Util.camelCaseToLowerCase(id));
        }

        /// <summary>
        /// Everything serialize writes. These fields survive save and load; the manager's other
        /// fields are rebuilt or recomputed.
        /// </summary>
        private class SaveState
        {
            public bool[] PendingEvents;
            public string PreviousSeasonId;
            public float TimeOfYear = 0.0f;
            /// <summary>
            /// The first weather roll comes after 100, half the regular interval of 200.
            /// </summary>
            public float TimeToWeatherDecision = 100.0f;
            public float Temperature = 10.0f;
            public float TemperatureTarget = 10.0f;
            public TextureSet PreviousTextureSet = TextureSet.Regular;
            /// <summary>
            /// Filled by harvestDetail and emptied from the front in onSeasonStart.
            /// </summary>
            public List<DetailRef> HarvestedDetails = new List<DetailRef>();

            public SaveState()
            {
            }
        }
    }
}
