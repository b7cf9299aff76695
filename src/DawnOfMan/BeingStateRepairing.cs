/*
 * Has a Human raise the condition of a built structure that is not destroyed. Each tick adds
 * efficiency times timeStep divided by build time. The state ends when increaseCondition returns
 * true or when the session's total passes MaxRepairAmount, and either way repair materials are
 * reset. For example, at efficiency 1 with a build time of 20, the cap is passed after just over
 * 10 time units.
 */
using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateRepairing : BeingStateBuildableOperation

    {

        public static BeingStateRepairing create(Structure structure)

        {

            BeingStateRepairing beingStateRepairing = new BeingStateRepairing();

            beingStateRepairing.initState(structure);

            return beingStateRepairing;

        }



        public BeingStateRepairing() => mBuildableOperationSaveState.DerivedState = this.mRepairingSaveState;



        protected override void increaseBuildingOperation(float timeStep)

        {

            Human human = (Human)mBeing;

            Structure structure = (Structure)getBuildable();

            // If the structure is destroyed or not yet built, repair stops and the human goes
            // idle.
            if (!structure.isDestroyed() && structure.isBuilt())

            {

                float repairStep = human.getEfficiencyRatio() * timeStep / structure.getStructureType().getBuildTime();

                // The running total is kept separately from the structure's condition, so the 0.5
                // cap applies to each repair session.
                mRepairingSaveState.RepairAmount += repairStep;

                if (structure.increaseCondition(repairStep) || mRepairingSaveState.RepairAmount > MaxRepairAmount)

                {

                    human.setIdle(AnimationType.Count);

                    structure.resetRepairMaterials();

                }

            }

            else

            {

                human.setIdle(AnimationType.Count);

            }

        }



        protected override AnimationType getAnimationType()

        {

            return AnimationType.Repairing;

        }



        private RepairingSaveState mRepairingSaveState = new RepairingSaveState();



        /// <summary>
        /// This is the most condition one repair session adds before the human stops.
        /// </summary>
        private const float MaxRepairAmount = 0.5f;



        private class RepairingSaveState

        {

            public float RepairAmount;

        }

    }

}
