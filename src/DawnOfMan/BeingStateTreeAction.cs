/*
 * Abstract base for timed work a Human does on a tree. initState resumes from the progress
 * fraction stored by TerrainManager and fixes the produced resources, rolling once for any bonus.
 * Each tick advances time, scaled by the speed factor and efficiency, and writes the fraction back
 * to the terrain. Every 10 time units it checks whether the human's needs allow continuing. Out of
 * season, the progress is reset and the human quits. On completion the stored progress goes back
 * to 0, ActionDone is set, and the subclass's onTreeActionDone runs once.
 */
using System;

using UnityEngine;

using MeldeMex;



namespace DawnOfMan

{

    public abstract class BeingStateTreeAction : BeingState

    {

        public BeingStateTreeAction() => mSaveState.DerivedState = this.mTreeActionSaveState;



        public void initState(TreeRef treeRef, float totalTime, GameplayParameters gameplayParameters)

        {

            mTreeActionSaveState.Tree = treeRef;

            // Earlier partial work on the same tree carries over. For example, progress 0.4 with a
            // total time of 10 starts the state at 4.
            mTreeActionSaveState.Time = TransientSingleton<TerrainManager>.CurrentInstance.treeActionProgress(treeRef) * totalTime;

            this.mTreeActionSaveState.TotalTime = totalTime;

            mTreeActionSaveState.GameplayParameters = gameplayParameters;

            mTreeActionSaveState.ProducedResources = new EntityAmounts(gameplayParameters.ProducedResources);

            // The bonus is rolled once when the state is set up, so the produced resources stay
            // fixed for the whole action.
            if (gameplayParameters.BonusResourcesChance > 0.0f)

            {

                if (Singleton<RandomGenerator>.Instance.randomBool(gameplayParameters.BonusResourcesChance))

                {

                    mTreeActionSaveState.ProducedResources.add(new EntityAmounts(gameplayParameters.BonusResources));

                }

            }

        }



        public override void tick(float timeStep)

        {

            // Once the action is done, tick does nothing more, so onTreeActionDone cannot run
            // twice.
            if (!mTreeActionSaveState.ActionDone)

            {

                // For example, a timeStep of 0.1, a speed factor of 1 and an efficiency of 0.8 add
                // 0.08 to the elapsed time.
                mTreeActionSaveState.Time += timeStep * mTreeActionSaveState.SpeedFactor * mBeing.getEfficiencyRatio();



                Human human = (Human)mBeing;



                if (validSeason())

                {

                    // mFirstTick lives on the instance, not in the save state. The GUI refresh is
                    // requested once for each new instance.
                    if (mFirstTick)

                    {

                        TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mTreeActionSaveState.Tree);

                        mFirstTick = false;

                    }



                    if (mTreeActionSaveState.Time >= mTreeActionSaveState.TotalTime)

                    {

                        // Progress is reset to 0 on completion, so the next action on this tree
                        // starts from the beginning.
                        TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, 0f);

                        mTreeActionSaveState.ActionDone = true;

                        onTreeActionDone();

                    }

                    else

                    {

                        TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, Mathf.Clamp01(mTreeActionSaveState.Time / mTreeActionSaveState.TotalTime));



                        // The evaluation timer counts raw timeStep, not scaled work time, and
                        // resets to 0, dropping any excess over 10.
                        this.mEvaluationTimer += timeStep;

                        if (mEvaluationTimer > EvaluationTime)

                        {

                            mEvaluationTimer = 0f;



                            if (!canContinueAction(human))

                            {

                                human.setIdle(AnimationType.Count);

                            }

                        }

                    }

                }

                else

                {

                    // Any progress stored on the tree is lost when the season doesn't match.
                    TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, 0f);

                    human.setIdle(AnimationType.Count);

                }

            }

        }



        private bool canContinueAction(Human human)

        {

            // If the first produced resource is edible, a human with low nutrition keeps working
            // even when another need is critical. Otherwise, a critical need in nutrition,
            // hydration, temperature or rest stops the action.
            bool isEatingTree = mTreeActionSaveState.ProducedResources.getEntry(0).getResourceType().hasAnyFlag(EntityFlags.Edible);

            if (isEatingTree && human.getNutrition().isLow())

                return true;

            else if (human.getNutrition().isCritical()

                  || human.getHydration().isCritical()

                  || human.getTemperature().isCritical()

                  || human.getRest().isCritical())

                return false;



            return true;

        }



        private bool validSeason()

        {

            // An empty availability string means the action is allowed in any season. Otherwise it
            // must match the current season id exactly.
            string seasonalAvailability = mTreeActionSaveState.GameplayParameters.SeasonalAvailability;

            if (seasonalAvailability.Length > 0)

            {

                if (seasonalAvailability != TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())

                {

                    return false;

                }

            }



            return true;

        }



        public override string getTargetDescription()

        {

            // The description uses the first produced resource, so ProducedResources needs at
            // least one entry.
            return mTreeActionSaveState.ProducedResources.getEntry(0).getResourceType().getName();

        }



        /// <summary>
        /// Called exactly once, on the tick where the elapsed time reaches the total time.
        /// </summary>
        public abstract void onTreeActionDone();



        protected TreeActionSaveState mTreeActionSaveState = new TreeActionSaveState();

        private float mEvaluationTimer = 0.0f;

        private bool mFirstTick = true;

        private const float EvaluationTime = 10f;



        protected class TreeActionSaveState

        {

            public GameplayParameters GameplayParameters;

            public EntityAmounts ProducedResources;

            public EntityAmounts BonusResources;

            public float Time;

            public float TotalTime;

            public TreeRef Tree;

            public object DerivedState;

            public bool ActionDone = false;

            /// <summary>
            /// Defaults to 1. The class is protected, so subclasses can change it through
            /// mTreeActionSaveState.
            /// </summary>
            public float SpeedFactor = 1.0f;

        }

    }

}
