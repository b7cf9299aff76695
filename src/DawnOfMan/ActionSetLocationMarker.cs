/*
 * Scenario action that places a location marker at a spot found by a search chosen with a
 * deserialized MarkerType. run first picks a reference point: either the last location marker or
 * the settlement position. Each MarkerType case then looks for its target near that point. The
 * found position becomes a LocationMarker with the configured Scale and with required and excluded
 * goals, which is handed to the marker manager. No marker is set when the chosen case leaves the
 * location empty.
 */
using System.Collections.Generic;
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionSetLocationMarker : ScenarioAction
    {
        private class State
        {
            public MarkerType MarkerType = MarkerType.NearestBank;
            public string EntityType = null;
            public GoalRef RequiredGoal = default(GoalRef);
            public GoalRef ExcludedGoal = default(GoalRef);
            public string WorkAreaId = null;
            public Vector2 Position = Constants.Vector2Zero;
            /// <summary>
            /// Scale defaults to 4 and RefPosition to the settlement. Together with the NearestBank
            /// default, an unconfigured marker goes on the bank nearest the settlement.
            /// </summary>
            public float Scale = 4f;
            public RefPosition RefPosition = RefPosition.Settlement;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            Vector3? location = null;
            // Only NearestMarker uses the previous location marker; every other RefPosition value
            // falls back to the settlement position.
            Vector3 pos = mState.RefPosition == RefPosition.NearestMarker ?
                    TransientSingleton<MarkerManager>.CurrentInstance.getLastLocationMarkerPosition() :
                    TransientSingleton<SettlementManager>.CurrentInstance.getSettlementPositon();

            switch (mState.MarkerType)
            {
                case MarkerType.NearestBank:
                    location = TransientSingleton<BankManager>.CurrentInstance.findNearest(pos).getPosition();
                    break;

                case MarkerType.NearestDetail:
                    // Picks the terrain detail prototype whose ProducedResources begins with
                    // EntityType. The loop keeps the last match, and index stays 0 when nothing
                    // matches. The nearest detail of that prototype within radius 100 is then
                    // searched for.
                    int index = 0;
                    DetailPrototypeParameters[] protos = TransientSingleton<TerrainManager>.CurrentInstance.getTerrain().getParameters().Details.DetailPrototypes;
                    for (int i = 0; i < protos.Length; i++)
                    {
                        if (protos[i].ProducedResources.StartsWith(mState.EntityType))
                            index = i;
                    }
                    location = TransientSingleton<TerrainManager>.CurrentInstance.findNearestDetail(pos, 100f, index);
                    break;

                case MarkerType.NearestMinable:
                    // Collects minables of type EntityType within radius 100 of the reference
                    // point.
                    List<MinableRef> minables = TransientSingleton<TerrainManager>.CurrentInstance.findMinables(pos, 100f, mState.EntityType);
                    MinableRef nearest = null;
                    float minDist = Mathf.Infinity;
                    // Keeps the minable closest to the reference point. For example, distances 12,
                    // 7 and 9 leave the one at 7.
                    for (int i = 0; i < minables.Count; i++)
                    {
                        float dist = Vector3.Distance(pos, minables[i].getPosition());
                        if (dist < minDist)
                        {
                            nearest = minables[i];
                            minDist = dist;
                        }
                    }
                    location = nearest.getPosition();
                    break;

                case MarkerType.NearestEntity:
                    PhysicalEntity physicalEntity = TransientSingleton<EntityManager>.CurrentInstance.findNearestNamed(pos, mState.EntityType);
                    if (physicalEntity == null)
                        throw new GameException("Coult not find entity named " + mState.EntityType);
                    location = physicalEntity.getPosition();
                    break;

                case MarkerType.NearestWorkArea:
                    // The work area is looked up by WorkAreaId, nearest to the reference point.
                    WorkArea workArea = TransientSingleton<TaskManager>.CurrentInstance.findNearestWorkArea(pos, mState.WorkAreaId);
                    location = workArea.getPosition();
                    break;

                case MarkerType.Position:
                    // Position ignores the reference point. Its x and y become world x and z,
                    // passed through floorPosition.
                    location = GameUtil.floorPosition(new Vector3(mState.Position.x, 0f, mState.Position.y));
                    break;
            }

            // location is still null when MarkerType matched no case, and then nothing is placed.
            if (location != null)
            {
                LocationMarker marker = new LocationMarker(location.Value, mState.Scale);
                // Goals are attached before the marker is handed to the marker manager, so it is
                // registered already configured.
                marker.setRequiredGoal(mState.RequiredGoal.Value);
                marker.setExcludedGoal(mState.ExcludedGoal.Value);
                TransientSingleton<MarkerManager>.CurrentInstance.setLocationMarker(marker);
            }
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
