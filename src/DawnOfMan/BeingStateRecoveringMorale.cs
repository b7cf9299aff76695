/*
 * Keeps a Human at a structure that restores morale. On first init the human registers as a
 * targeter of the structure, and destroy unregisters it. Each tick adds a fixed rate times
 * timeStep both to morale and to a running total. The state ends when the structure stops being
 * operational, when morale.increase returns true, or when the total passes the structure type's
 * restore amount. Ending it applies a morale cooldown for that structure type and sets the human
 * to idle.
 */
using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateRecoveringMorale : BeingState

    {

        /// <summary>
        /// At 5/1800 per unit of timeStep, a restore amount of 1 is passed after about 360 units.
        /// </summary>
        public const float MoraleIncrease = 5f / 1800.0f;



        public static BeingStateRecoveringMorale create(Structure structure)

        {

            BeingStateRecoveringMorale beingStateRecoveringMorale = new BeingStateRecoveringMorale();

            beingStateRecoveringMorale.initState(structure);

            return beingStateRecoveringMorale;

        }



        /// <summary>
        /// Attaches this class's own state object to the base save state, so the structure
        /// reference and the progress are held alongside it.
        /// </summary>
        public BeingStateRecoveringMorale() => mSaveState.DerivedState = this.mRecoveringMoraleSaveState;



        public void initState(Structure structure)

        {

            mRecoveringMoraleSaveState.Structure = new EntityRef<Structure>((Entity)structure);

        }



        public override void onInit()

        {

            mBeing.playAnimation(AnimationType.RecoveringMorale, WrapMode.Loop, null);

            mBeing.setActiveProp(null, null, null);

        }



        public override void onFirstInit()

        {

            // The structure reference must resolve to a structure at this point, because it is
            // used without a null check.
            mRecoveringMoraleSaveState.Structure.Value.addTargeter(mBeing);

        }



        public override void destroy()

        {

            Structure structure = mRecoveringMoraleSaveState.Structure.Value;

            // The structure may already be gone when the state is torn down. The null check avoids
            // calling removeTargeter on nothing.
            if (structure != null)

            {

                structure.removeTargeter(mBeing);

            }

            base.destroy();

        }



        public override void tick(float timeStep)

        {

            Human human = (Human)mBeing;

            Stat morale = human.getMorale();

            float increase = MoraleIncrease * timeStep;

            // The total is raised before the end checks, so a single tick can push it past the
            // restore amount.
            this.mRecoveringMoraleSaveState.MoraleRecovered += increase;



            Structure structure = this.mRecoveringMoraleSaveState.Structure.Value;

            // Short-circuit order matters here: if the structure is not operational,
            // morale.increase is not called, so no morale is added on that tick.
            if (!structure.isOperational() || morale.increase(increase) || this.mRecoveringMoraleSaveState.MoraleRecovered > structure.getStructureType().getMoraleRestore())

            {

                human.addMoraleCooldown(structure.getStructureType());

                mBeing.setIdle(AnimationType.Count);

            }

        }



        private RecoveringMoraleSaveState mRecoveringMoraleSaveState = new RecoveringMoraleSaveState();



        public override bool isRecovering()

        {

            return true;

        }



        public override bool areTasksAllowed()

        {

            return false;

        }



        /// <summary>
        /// Holds the target structure and how much morale has been recovered so far in this state.
        /// </summary>
        private class RecoveringMoraleSaveState

        {

            public EntityRef<Structure> Structure;

            public float MoraleRecovered = 0f;

        }

    }

}
