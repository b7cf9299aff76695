/*
 * The idle state asks the being's AI what to do next. It runs the AI once on the first update,
 * after checking for an age switch, and then at most every MinAiTime seconds from tick. On entry
 * it picks an idle animation matching any held weapon. For humans it also settles the current
 * task: done tasks are finished and destroyed, and a human is dropped from an overfull non-direct
 * task. Unclipping and fetching resources to store stay blocked until the first update has run,
 * and the state counts as unproductive.
 */
using System;
using MeldeMex;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Xml.Serialization;

namespace DawnOfMan
{
    public class BeingStateIdle : BeingState
    {
        // Try to avoid updates calculation every frame.
        private const float MinAiTime = 5.0f;

        public class IdleSaveState
        {
            /// <summary>
            /// Stays true until the first update has run the AI, and gates canUnclip and
            /// canGoGetResourcesToStore.
            /// </summary>
            public bool FirstFrame = true;
            /// <summary>
            /// Starts at zero, so the first tick runs the AI at once unless update has already
            /// reset it.
            /// </summary>
            public float AiTimeLeft = 0.0f;
        };

        private IdleSaveState mIdleSaveState = new IdleSaveState();

        public BeingStateIdle()
        {
            mSaveState.DerivedState = mIdleSaveState;
        }

        public static BeingStateIdle create()
        {
            return new BeingStateIdle();
        }

        public override void onInit()
        {
            if (mBeing.isActive())
            {
                // Count is passed as the secondary animation when the held prop is not one of the
                // weapon subcategories below.
                AnimationType secondaryAnimation = AnimationType.Count;
                ResourceType activeProp = mBeing.getActiveProp() as ResourceType;
                if (activeProp != null)
                {
                    SubCategory subCategory = activeProp.getSubCategory();
                    if (subCategory == SubCategory.Spear)
                    {
                        // Spears use the large-weapon idle, and axes and swords use the
                        // small-weapon idle.
                        secondaryAnimation = AnimationType.IdleLargeWeapon;
                    }
                    else if (activeProp.getSubCategory() == SubCategory.Axe ||
                            subCategory == SubCategory.Sword)
                    {
                        secondaryAnimation = AnimationType.IdleSmallWeapon;
                    }
                }

                mBeing.playAnimation(AnimationType.Idle, secondaryAnimation, WrapMode.Loop);

                Human human = mBeing as Human;
                if (human != null)
                {

                    // Not having the isInit here is creating a problem when a unit
                    // is spawned by a task, so tick is never called again and then
                    // the unit does not know the attachedness isnt correct.
                    Task task = human.getTask();
                    // Tasks that are not yet inited are skipped, so their state is left unchanged
                    // here.
                    if (task != null && task.isInited())
                    {
                        if (task.isDone())
                        {
                            task.onDone();
                            // A finished task is completed and destroyed here as the human returns
                            // to idle.
                            TransientSingleton<TaskManager>.CurrentInstance.destroyTask(task);
                        }
                        else if (task.isDirect())
                        {
                            // Direct tasks should be front of tasks 
                        }
                        else
                        {
                            // Remove the task if the maximum number of performers is exceeded
                            if (task.getPerformerCount() > task.getMaxPerformers())
                            {
                                human.clearTask();
                            }
                        }
                    }

                    // Done for every human after the task check, whatever the task outcome.
                    human.setAutoToolProp();
                }
            }
        }

        public override void onFirstInit()
        {
            Animal animal = mBeing.getAttached<Animal>();
            if (animal != null)
            {
                // An animal attached to the being is set idle as well, so it stops any joint
                // action.
                animal.setIdle();
            }

            // Idle sounds are suppressed while primal vision is enabled.
            if (!TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                float chance;
                SfxDefinition soundDefinition = mBeing.getIdleSound(out chance);
                if (soundDefinition != null)
                {
                    if (Singleton<RandomGenerator>.Instance.randomBool(chance))
                    {
                        Singleton<SfxPlayer>.Instance.play3D(soundDefinition, mBeing.getPosition());
                    }
                }
           }
        }

        public override void update(float timeStep)
        {
            if (!mBeing.isAlive())
            {
                // Idle is only valid for alive, active beings. Any other being means the state was
                // entered wrongly, so the game fails loudly.
                throw new Exception("Being should be alive when idle: " + mBeing);
            }

            if (!mBeing.isActive())
            {
                throw new Exception("Being should be active when idle: " + mBeing);
            }

            if (mIdleSaveState.FirstFrame)
            {
                // Make sure that we did upgrade before starting an update.
                // We are still not sure if this is so important, it is mostly for mud huts to be removed after upgrading to huts.
                mBeing.checkAgeSwitch();

                runAi();
                mIdleSaveState.FirstFrame = false;
            }
        }

        public override void tick(float timeStep)
        {
            if (!mBeing.isAlive())
            {
                throw new Exception("Being should be alive when idle: " + mBeing);
            }

            if (!mBeing.isActive())
            {
                throw new Exception("Being should be active when idle: " + mBeing);
            }

            mIdleSaveState.AiTimeLeft -= timeStep;
            // Once the timer runs out, the AI runs and the timer resets to MinAiTime, so decisions
            // repeat every 5 seconds while idle.
            if (mIdleSaveState.AiTimeLeft <= 0)
            {
                runAi();
            }
        }

        private void runAi()
        {
    		mBeing.runAi();
    		// Every AI run, from update or tick, restarts the 5-second wait.
    		mIdleSaveState.AiTimeLeft = MinAiTime;
        }

        public override bool canUnclip()
        {
            return !mIdleSaveState.FirstFrame;
        }

        public override bool canGoGetResourcesToStore()
        {
            return !mIdleSaveState.FirstFrame;
        }

        public override bool isUnproductive()
        {
            return true;
        }
    }
}
