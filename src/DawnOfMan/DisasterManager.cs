/*
 * Runs at most one disaster at a time. Each tick without an active disaster counts down a timer
 * for each disaster, rolled from the scenario's period and variance, and starts that disaster when
 * its timer expires in an allowed season. Each update advances the active disaster's clock and
 * ends the disaster once the clock passes its randomized total time. Only State is serialized, so
 * after loading, init must run to rebuild the disaster objects and re-initialize the one that was
 * active.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class DisasterManager: TransientSingleton<DisasterManager>, SelfSerializable
    {
        public const int InvalidDisasterIndex = -1;

        /// <summary>
        /// DisasterIndex is saved as a position in mDisasters, so the order built in initDisasters
        /// defines what a saved index means.
        /// </summary>
        class State
        {
            /// <summary>
            /// Time left for each disaster until its next attempt, indexed like mDisasters and
            /// created on the first countdown.
            /// </summary>
            public float[] NextDisasters = null;
            public float Time = 0;
            public float TotalTime = 10;
            public int DisasterIndex = InvalidDisasterIndex;

            public State()
            {

            }
        }
        State mState = new State();

        Disaster[] mDisasters;
        ScenarioDisaster[] mScenarioDisasters;

        public DisasterManager()
        {

        }

        public void initState()
        {
            
        }

        public void init()
        {
            initDisasters();

            mScenarioDisasters = new ScenarioDisaster[mDisasters.Length];
            for (int i = 0; i < mDisasters.Length; i++)
            {
                // The scenario entry is found by the class name without "Disaster", so
                // DisasterBlizzard becomes "Blizzard". A disaster with no entry is never
                // scheduled.
                mScenarioDisasters[i] = TransientSingleton<Scenario>.CurrentInstance.findDisaster(mDisasters[i].GetType().Name.Replace(
                    "Disaster", ""));
            }

            //Re-initialize previously instantiated disaster
            if(mState.DisasterIndex != InvalidDisasterIndex)
            {
                mDisasters[mState.DisasterIndex].init();
            }
        }

        private void initDisasters()
        {
            List<Disaster> _disasters = new List<Disaster>();
            _disasters.Add(new DisasterBlizzard());
            _disasters.Add(new DisasterStorm());

            mDisasters = _disasters.ToArray();
        }

        /// <summary>
        /// Matches the same shortened name case-insensitively, so "storm" gives 1. No match gives
        /// InvalidDisasterIndex.
        /// </summary>
        public int getDisasterIndex(string name) {
            string _search = name.ToLower();
            for(int i = 0; i < mDisasters.Length; i++) {
                if(mDisasters[i].GetType().Name.Replace(
                    "Disaster", "").ToLower() == _search)
                {
                    return i;
                }
            }
            return InvalidDisasterIndex;
        }

        public void update(float timeStep)
        {
            if(mState.DisasterIndex != InvalidDisasterIndex)
            {
                Disaster _curDisaster = mDisasters[mState.DisasterIndex];

                mState.Time += timeStep;
                _curDisaster.update(timeStep);

                // The end resets Time and the index. trigger set this disaster's NextDisasters
                // entry to 0, so its next countdown is rolled fresh on a later tick.
                if (mState.Time > mState.TotalTime)
                {
                    _curDisaster.destroy();
                    mState.Time = 0;
                    mState.DisasterIndex = InvalidDisasterIndex;
                    
                }
            }
        }

        public void tick(float timeStep)
        {
            if(isDisasterActive())
            {
                Disaster _curDisaster = mDisasters[mState.DisasterIndex];
                _curDisaster.tick(timeStep);
            }
            else
            {
                updateNextDisasters(timeStep);
            }
        }

        public bool isDisasterActive()
        {
            return mState.DisasterIndex != InvalidDisasterIndex;
        }

        private void updateNextDisasters(float timeStep)
        {
            if (mState.NextDisasters == null)
            {
                mState.NextDisasters = new float[mDisasters.Length];
                for (int i = 0; i < mState.NextDisasters.Length; i++)
                {
                    mState.NextDisasters[i] = 0;
                }
            }

            Scenario _scenario = TransientSingleton<Scenario>.CurrentInstance;
            for (int i = 0; i < mState.NextDisasters.Length; i++)
            {
                ScenarioDisaster _disaster = mScenarioDisasters[i];
                if(_disaster!= null)
                {
                    // A timer at or below zero is rolled first: a Period of 600 with a Variance of
                    // 100 gives a value from 500 to 700, and never less than 1.
                    if (mState.NextDisasters[i] <= 0)
                    {
                        mState.NextDisasters[i] = Mathf.Max(1,
                             _disaster.Period.Value + Singleton<RandomGenerator>.Instance.range(
                                 -_disaster.Variance.Value, 
                                 _disaster.Variance.Value
                             ));
                    }
                    else
                    {
                        mState.NextDisasters[i] -= timeStep;
                        if (mState.NextDisasters[i] <= 0)
                        {
                            // If the season check fails, the timer stays at or below zero and is
                            // rolled again on the next tick. If another disaster has already
                            // started in this loop, trigger ignores the call and this timer is
                            // likewise rolled again later.
                            if (isValidTimeOfyear(mDisasters[i]))
                            {
                                trigger(i);
                            }
                        }
                    }
                }
            }
        }

        bool isValidTimeOfyear(Disaster disaster)
        {
            string _season = disaster.getAllowedSeason();
            if(_season == null)
            {
                return true;
            }

            if(_season == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())
            {
                // A disaster tied to a season may start only while that season's progress is below
                // 0.5, that is, in its first half.
                if (TransientSingleton<SeasonManager>.CurrentInstance.getSeasonProgress() < 0.5f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires an active disaster, because DisasterIndex is used directly as an array index.
        /// </summary>
        public float getIntensity()
        {
            return getIntensty(mState.Time, mState.TotalTime, mDisasters[mState.DisasterIndex].getFadeTime());
        }

        public void trigger(int index)
        {
            // Ignored while a disaster is active. The duration is the base time plus a random
            // offset, so the blizzard's 300 ± 60 gives 240 to 360.
            if (mState.DisasterIndex == InvalidDisasterIndex)
            {
                TransientSingleton<TimeManager>.CurrentInstance.setNormalSpeed();
                Disaster _newDisaster = mDisasters[index];
                _newDisaster.init();
                mState.DisasterIndex = index;
                mState.Time = 0;
                mState.TotalTime = _newDisaster.getTotalTime() +
                    Singleton<RandomGenerator>.Instance.range(
                        -_newDisaster.getTotalTimeVariance(), _newDisaster.getTotalTimeVariance());

                // The message text is looked up in StringList by the class name after
                // camelCaseToLowerCase.
                TransientSingleton<MessageLog>.CurrentInstance.add(
                    StringList.get(Util.camelCaseToLowerCase(_newDisaster.GetType().Name)),
                    _newDisaster.getIcon());
                mState.NextDisasters[index] = 0;
            }
        }

        /// <summary>
        /// Fades in linearly over fadeTime, holds full strength, then fades out linearly over the
        /// last fadeTime. With a fade of 10 and a total of 300, time 5 gives 0.5, time 150 gives 1,
        /// and time 295 gives 1 - 5/10 = 0.5.
        /// </summary>
        float getIntensty(float time, float totalTime, float fadeTime)
        {
            if (time < fadeTime)
            {
                return time / fadeTime;
            }
            else
            {
                float fadeOutStart = totalTime - fadeTime;
                if (time > fadeOutStart)
                {
                    return 1.0f - ((time - fadeOutStart) / fadeTime);
                }
                return 1;
            }
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
        
        public SfxDefinitionAmbient getAmbientSound()
        {
            if(mState.DisasterIndex != InvalidDisasterIndex)
            {
                return mDisasters[mState.DisasterIndex].getAmbientSound();
            }
            
            return null;
        }

        public Disaster getCurrentDisaster()
        {
            if (mState.DisasterIndex != InvalidDisasterIndex)
            {
                return mDisasters[mState.DisasterIndex];
            }
            return null;
        }
    }
}
