/*
 * Plays one animation for a fixed time and then switches the being into a queued state. The
 * animation is held on its last frame. Each update adds timeStep, and the switch happens once the
 * total passes the given time. The description reports the queued state's description, and
 * requiresAlive returns false.
 */
using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateTransition : BeingState

    {

        public static BeingStateTransition create(AnimationType animationType, float time, BeingState transitionState)

        {

            BeingStateTransition state = new BeingStateTransition();

            state.initState(animationType, time, transitionState);

            return state;

        }



        public BeingStateTransition() => mSaveState.DerivedState = this.mTransitionSaveState;



        private void initState(AnimationType animationType, float time, BeingState transitionState)

        {

            mTransitionSaveState.AnimationType = animationType;

            mTransitionSaveState.TransitionState = transitionState;

            // The elapsed time starts at zero, so the full given time is always waited out.
            mTransitionSaveState.Time = 0f;

            mTransitionSaveState.TotalTime = time;

        }



        public override void onInit()

        {

            // ClampForever holds the last frame if the animation ends before the time is up.
            mBeing.playAnimation(mTransitionSaveState.AnimationType, WrapMode.ClampForever, null);

        }



        public override void update(float timeStep)

        {

            mTransitionSaveState.Time += timeStep;

            // The comparison is strict. With a total of 2 and steps of 0.5, the switch happens on
            // the fifth update, at 2.5.
            if (mTransitionSaveState.Time > mTransitionSaveState.TotalTime)

            {

                mBeing.setState(mTransitionSaveState.TransitionState);

            }

        }



        public BeingState getTransitionState()

        {

            return mTransitionSaveState.TransitionState;

        }



        /// <summary>
        /// The queued state's description is reported here, so the being shows where it is headed.
        /// </summary>
        public override string getDescription()

        {

            return mTransitionSaveState.TransitionState.getDescription();

        }



        public override bool requiresAlive()

        {

            return false;

        }



        private TransitionSaveState mTransitionSaveState = new TransitionSaveState();



        /// <summary>
        /// Holds the queued state, the animation, the elapsed time and the total wait.
        /// </summary>
        private class TransitionSaveState

        {

            public BeingState TransitionState;

            public AnimationType AnimationType;

            public float Time;

            public float TotalTime;

        }

    }

}
