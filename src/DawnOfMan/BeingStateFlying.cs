/*
 * Moves a flying being toward a target position along Hermite spline segments. Each segment starts
 * at the current position, begins along the current heading and ends at the target. update either
 * asks the AI for a new action once within the saved target distance, or advances along the
 * current spline. tick handles the wing animation and a periodic chance of an idle sound. The
 * spline and its progress are not part of the save state, so a fresh segment is built from
 * wherever the being is whenever none exists.
 */
using MeldeMex;
using UnityEngine;
using System.Xml.Serialization;

namespace DawnOfMan
{
    public class BeingStateFlying : BeingState
    {
        private FlyingSaveState mFlyingSaveState = new FlyingSaveState();

        /// <summary>
        /// Count acts as a "nothing played yet" marker, so the first playAnimation call always
        /// starts an animation.
        /// </summary>
        private AnimationType mLastAnimation = AnimationType.Count;

        private HermiteSpline mNextSpline;

        /// <summary>
        /// Progress along mNextSpline, from 0 at the start to 1 at the end.
        /// </summary>
        private float mT;
        /// <summary>
        /// Progress gained per second, set by calculateSpline from the move speed and segment
        /// length.
        /// </summary>
        private float mTDelta;

        public const float SoundPeriod = 10.0f;
        /// <summary>
        /// Minimum segment length. calculateSpline refuses to build a spline for targets closer
        /// than this.
        /// </summary>
        public const float TargetDistance = 0.1f;
        public const float RecalculatePathDistance = 10.0f;
        public const float SqrRecalculatePathDistance = RecalculatePathDistance * RecalculatePathDistance;

        public BeingStateFlying()
        {
            mSaveState.DerivedState = mFlyingSaveState;
        }

        public static BeingStateFlying create(Vector3 position, float targetDistance, AiRule aiRule, PhysicalEntity parameter)
        {
            BeingStateFlying being = new BeingStateFlying();
            being.initState(position, targetDistance, aiRule, parameter);
            return being;
        }

        private void initState(Vector3 position, float targetDistance, AiRule aiRule, PhysicalEntity parameter)
        {
            mFlyingSaveState.TargetPosition = position;
            mFlyingSaveState.TargetDistance = targetDistance;
            mFlyingSaveState.Parameter = new EntityRef<PhysicalEntity>(parameter);
            // Without an AI rule, AiRule keeps its Invalid default, and getDescription then only
            // prints the target position.
            if (aiRule != null)
            {
                mFlyingSaveState.AiRule = new AiRuleRef(aiRule);
            }
        }

        public override void onInit()
        {
            updateAnimation();
        }

        public override void update(float timeStep)
        {
            float targetDistanceSq = mFlyingSaveState.TargetDistance * mFlyingSaveState.TargetDistance;
            // Distances are compared squared to avoid a square root. For example, TargetDistance 2
            // gives a threshold of 4.
            if ((mFlyingSaveState.TargetPosition - mBeing.getPosition()).sqrMagnitude < targetDistanceSq)
            {
                onTargetReached();
            }
            else
            {
                moveAlongPath(timeStep);
            }
        }

        public override void tick(float timeStep)
        {
            updateAnimation();
            updateSound(timeStep);
        }

        private void updateAnimation()
        {
            // Swing wings when going up and stop to glide when going down.
            if (mBeing.getDirection().y > 0)
            {
                // Moving is played while the heading points upward and Idle while level or
                // descending. The comment's wing swinging and gliding rely on these animations.
                playAnimation(AnimationType.Moving);
            }
            else
            {
                playAnimation(AnimationType.Idle);
            }
        }


        private void updateSound(float timeStep)
        {
            mFlyingSaveState.SoundTimer -= timeStep;

            // The timer counts down to below zero, then resets to SoundPeriod, so a sound is
            // attempted about every 10 seconds. Whether it plays depends on PlayChance.
            if (mFlyingSaveState.SoundTimer < 0)
            {
                SfxDefinitionEntityIdle soundDefinition = AudioList<AudioListGameEntities>.Instance.getIdleSound(mBeing.getEntityType());
                if (soundDefinition != null)
                {
                    if (Singleton<RandomGenerator>.Instance.randomBool(soundDefinition.PlayChance))
                    {
                        Singleton<SfxPlayer>.Instance.play3D(soundDefinition, mBeing.getPosition());
                    }
                }
                mFlyingSaveState.SoundTimer = SoundPeriod;

            }
        }

        private void playAnimation(AnimationType animationType)
        {
            // Skipping an already playing animation keeps the per-tick calls in updateAnimation
            // from restarting the loop.
            if (mLastAnimation != animationType)
            {
                mBeing.playAnimation(animationType, WrapMode.Loop, 1.0f);
                mLastAnimation = animationType;
            }
        }

        public override string getDescription()
        {

            string description = "";
            description += "TargetPosition: " + mFlyingSaveState.TargetPosition + "\n";

            AiRule aiRule = mFlyingSaveState.AiRule.getValue(mBeing);
            if (aiRule != null)
            {
                description += "AIRule: " + aiRule.GetType().Name + "\n";
            }
            return description;
        }

        private void moveAlongPath(float timeStep)
        {
            if (mNextSpline == null)
            {
                // With no spline and the target nearer than TargetDistance, the being goes idle
                // instead of moving.
                if (!calculateSpline())
                {
                    mBeing.setIdle();
                    return;
                }
            }

            if (mNextSpline != null)
            {
                // The being faces along the spline's tangent at its current progress.
                mBeing.setTransform(mNextSpline.calculatePosition(mT), mNextSpline.calculateTangent(mT).normalized);
                mT += mTDelta * timeStep;
                if (mT > 1.0f)
                {
                    // Passing the end drops the spline, so the next update builds a new one from
                    // the reached position toward the target.
                    mNextSpline = null;
                }
            }

            float targetDistanceSq = mFlyingSaveState.TargetDistance * mFlyingSaveState.TargetDistance;
            // Checked again after moving so the AI runs in the same frame the being arrives.
            if ((mFlyingSaveState.TargetPosition - mBeing.getPosition()).sqrMagnitude < targetDistanceSq)
            {
                onTargetReached();
            }
        }

        private bool calculateSpline()
        {
            Vector3 start = mBeing.getPosition();
            Vector3 end = mFlyingSaveState.TargetPosition;
            float length = (end - start).magnitude;
            if (length < TargetDistance)
            {
                return false;
            }

            // The start tangent is the current heading scaled by the distance and the end tangent
            // is the straight line to the target, so the curve leaves smoothly along the current
            // flight direction.
            mNextSpline = new HermiteSpline(start, end, mBeing.getDirection() * length, end - start);

            // We have a clamping problem for long unit lenghts
            mT = Mathf.Clamp01(mT - 1.0f);
            // Progress rate is speed over straight-line length. For example, speed 5 over a
            // 20-unit segment gives 0.25 per second, about 4 seconds per segment.
            mTDelta = mBeing.getMoveSpeed() / length;
            return true;
        }

        public override Vector3 getTargetPosition()
        {
            return base.getTargetPosition();
        }

        private void onTargetReached()
        {
            // Reaching the target hands control back to the AI, which chooses the being's next
            // state.
            mBeing.runAi();
        }

        public override HermiteSpline getSpline()
        {
            return mNextSpline;
        }

        private class FlyingSaveState
        {
            public EntityRef<PhysicalEntity> Parameter;
            public Vector3 TargetPosition;
            public float TargetDistance;
            public AiRuleRef AiRule = AiRuleRef.Invalid;
            /// <summary>
            /// Starts at SoundPeriod, so the first idle sound chance comes after a full period
            /// rather than immediately.
            /// </summary>
            public float SoundTimer = SoundPeriod;
        }
    }
}
