/*
 * Harvests a tree through the shared tree-action base. This class adds the harvesting animation
 * and tool, morale loss while working, and a season and tree-existence check before every tick.
 * When the action completes, it removes the tree's harvest through the terrain manager and drops
 * the produced resources. They go at the tree if an unassigned harvest task is within 30 units,
 * otherwise around the harvester. Tool wear is then applied. The human always goes idle afterward
 * and the tree is deselected.
 */
using System;
using System.Xml.Serialization;
using MeldeMex;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DawnOfMan
{
    public class BeingStateHarvesting : BeingStateTreeAction
    {
        /// <summary>
        /// Radius within which an unassigned harvest task makes resources drop at the tree instead
        /// of near the harvester.
        /// </summary>
        private const float TaskSearchDistance = 30;

        public BeingStateHarvesting()
        {
        }

        public static BeingStateHarvesting create(TreeRef treeRef, GameplayParameters gameplayParameters)
        {
            BeingStateHarvesting being = new BeingStateHarvesting();
            // The base tree action receives HarvestTime as the duration of one harvest.
            being.initState(treeRef, Constants.BeingStateHarvesting.HarvestTime, gameplayParameters);
            return being;
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Harvesting, WrapMode.Loop);
        }

        public override void onFirstInit()
        {
            Human human = (Human)mBeing;
            // Captured on first init into the shared tree-action save state, so it persists across
            // saves.
            mTreeActionSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Harvesting);
            // Passes false to findTool, and the resulting tool's type is shown as the held prop
            // for the whole harvest.
            mBeing.setActiveProp(human.findTool(ResourceAttribute.Harvesting, false).getResourceType());
        }

        public override void tick(float timeStep)
        {
            if (canHarvest())
            {
                Human human = (Human)mBeing;
                // Morale decays at a steady rate, so ticks adding up to HarvestTime seconds cost
                // exactly HarvestStateMoraleLoss in total.
                human.getMorale().decay(timeStep * Constants.Morale.HarvestStateMoraleLoss / Constants.BeingStateHarvesting.HarvestTime);

                base.tick(timeStep);
            }
            else
            {
                // A tree removed meanwhile, or a change of season, ends harvesting without
                // producing anything.
                mBeing.setIdle();
            }
        }

        public override void onTreeActionDone()
        {
            // Rechecked here because the tree or season may have changed since the last tick.
            if (canHarvest())
            {
                TransientSingleton<TerrainManager>.CurrentInstance.harvestTree(mTreeActionSaveState.Tree);

                Task task = TransientSingleton<TaskManager>.CurrentInstance
                        .findNearestUnassignedTask<TaskHarvest>(mBeing.getPosition());
                
                // Only the nearest unassigned harvest task is checked, and only its distance
                // matters when choosing the drop point.
                if (task != null && Vector3.Distance(task.getPosition(), mBeing.getPosition()) < TaskSearchDistance)
                {
                    // if there is an harvest task near, drop the resources there
                    TransientSingleton<EntityManager>.CurrentInstance.generateEntities(
                        mTreeActionSaveState.ProducedResources,
                        mTreeActionSaveState.Tree.getPosition(),
                        GenerationFlags.None);
                }
                else
                {
                    // just drop the resources near the unit
                    TransientSingleton<EntityManager>.CurrentInstance.generateEntities(
                            mTreeActionSaveState.ProducedResources,
                            mBeing,
                            GenerationFlags.None);
                }

                Resource tool = mBeing.findTool(ResourceAttribute.Harvesting);
                if (tool != null)
                {
                    tool.onUsage(1);
                }
            }
            // Reached whether or not the harvest succeeded, so the human never stays in this state
            // after the action finishes.
            mBeing.setIdle();

            TransientSingleton<Selection>.CurrentInstance.deselect(mTreeActionSaveState.Tree);
        }

        public override bool isHarvesting()
        {
            return true;
        }

        private bool canHarvest()
        {
            // The tree's gameplay parameters must name the current season as its availability, or
            // harvesting stops.
            return (!TransientSingleton<TerrainManager>.CurrentInstance.treeIsRemoved(mTreeActionSaveState.Tree)) &&
                   (mTreeActionSaveState.GameplayParameters.SeasonalAvailability == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId());
        }

    }
}
