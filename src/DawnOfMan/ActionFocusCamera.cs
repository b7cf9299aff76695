/*
 * Scenario action that focuses the game camera on a point chosen by a deserialized Location
 * setting, at the configured Distance and Rotation. run starts from the camera's current position
 * and replaces it only in the marker and entity cases. Any other Location therefore refocuses the
 * camera where it already is.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionFocusCamera : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Count is the default and matches no case in run, so an unconfigured action keeps the
            /// camera's own position as the focus point, with distance 40 and rotation 0.
            /// </summary>
            public FocusCameraLocation Location = FocusCameraLocation.Count;
            public string EntityName = null;
            public float Distance = 40f;
            public float Rotation = 0f;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            Vector3 focusPoint = TransientSingleton<GameCamera>.CurrentInstance.getPosition();
            switch (mState.Location)
            {
                case FocusCameraLocation.LastMarker:
                    // Uses the position of the most recently placed location marker as the focus
                    // point.
                    focusPoint = TransientSingleton<MarkerManager>.CurrentInstance.getLastLocationMarkerPosition();
                    break;
                case FocusCameraLocation.MarkerAverage:
                    focusPoint = TransientSingleton<MarkerManager>.CurrentInstance.getMarkerAveragePosition();
                    break;
                case FocusCameraLocation.Entity:
                    // Searches outward from the camera's current position for the nearest entity
                    // carrying EntityName. If none is found, the scenario is treated as wrongly
                    // defined and a ScenarioDefinitionError is thrown instead of focusing.
                    PhysicalEntity physicalEntity = TransientSingleton<EntityManager>.CurrentInstance.findNearestNamed(TransientSingleton<GameCamera>.CurrentInstance.getPosition(), mState.EntityName);
                    if (physicalEntity != null)
                        focusPoint = physicalEntity.getPosition();
                    else
                        throw new ScenarioDefinitionError("Could not find entity to focus camera: " + mState.EntityName);
                    break;
            }
            TransientSingleton<GameCamera>.CurrentInstance.focus(focusPoint, mState.Distance, mState.Rotation);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
