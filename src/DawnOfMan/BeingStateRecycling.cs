/*
 * Has a Human take apart a structure through the buildable-operation hook. Progress per tick is
 * efficiency times timeStep divided by the structure type's build time, so at efficiency 1 a full
 * recycle takes one build time. On completion the code restores nav nodes, destroys the structure
 * and idles the human. When the upgrade flag is set, it then places a buildable of the upgraded
 * type at the same spot, queues a build task for it, and feeds it the recovered materials it still
 * needs.
 */
using System.Collections.Generic;

using MeldeMex;

using UnityEngine;



namespace DawnOfMan

{

    public class BeingStateRecycling : BeingStateBuildableOperation

    {

        public static BeingStateRecycling create(Buildable buildable, bool upgrade = false)

        {

            BeingStateRecycling recyclingState = new BeingStateRecycling();

            recyclingState.initState(buildable, upgrade);

            return recyclingState;

        }



        public BeingStateRecycling() => mBuildableOperationSaveState.DerivedState = this.mRecyclingSaveState;



        public void initState(Buildable buildable, bool upgrade)

        {

            initState(buildable);

            mRecyclingSaveState.Upgrade = upgrade;

        }



        protected override void increaseBuildingOperation(float timeStep)

        {

            Human human = (Human)mBeing;

            Structure structure = (Structure)getBuildable();

            // Recycling stops, with the human going idle, if the structure is missing, already
            // recycled, destroyed, or still has craft recipes.
            if (structure != null && !structure.isRecycled() && !structure.isDestroyed() && structure.getCraftRecipeCount() == 0)

            {

                // Slots are emptied only while progress is exactly zero, that is, on the first
                // step of recycling.
                if (structure.getRecycleProgress() == 0)

                {

                    structure.emptySlots();

                }

                // For example, efficiency 0.5, timeStep 1 and a build time of 20 give 0.025 per
                // tick, so recycling finishes after 40 such ticks.
                float recycleStep = human.getEfficiencyRatio() * timeStep / structure.getStructureType().getBuildTime();

                List<Resource> materials = null;



                // materials is passed by ref and read afterwards as the recovered resources. A
                // true result marks the recycle as finished.
                if (structure.increaseRecycleProgress(recycleStep, ref materials))

                {

                    structure.restoreNavNodes();

                    TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(structure);

                    human.setIdle(AnimationType.Count);



                    if (mRecyclingSaveState.Upgrade)

                    {

                        StructureType type = (StructureType)structure.getStructureType().getUpgrade();

                        // Taking the variant modulo the new type's variant count keeps it in
                        // range; for example, variant 3 with 2 variants becomes 1. The new
                        // buildable starts at progress 0 with the upgrade type's costs.
                        Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBuildable(typeof(Structure), type, structure.getPosition(), structure.getRotation(), structure.getVariant() % type.getVariantCount(), 0.0f, type.getCosts(), WallModel.Count);

                        TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskBuild>(buildable);

                        for (int index = 0; index < materials.Count; ++index)

                        {

                            // Only resource types the new buildable still lists as pending
                            // construction material are handed over. Any others are not added to
                            // it.
                            if (buildable.isPendingConstructionMaterial(materials[index].getResourceType()))

                            {

                                buildable.addMaterial(null, materials[index], MaterialPurpose.Construction);

                            }

                        }

                    }

                }

            }

            else

            {

                human.setIdle(AnimationType.Count);

            }

        }



        protected override AnimationType getAnimationType()

        {

            return AnimationType.Building;

        }



        public override bool isFinalizingTask()

        {

            return true;

        }



        private RecyclingSaveState mRecyclingSaveState = new RecyclingSaveState();



        /// <summary>
        /// Holds the upgrade flag set when the state is created.
        /// </summary>
        private class RecyclingSaveState

        {

            public bool Upgrade = false;

        }

    }

}
