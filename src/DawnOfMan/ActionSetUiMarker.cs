/*
 * Scenario action that builds a UI marker for the kind named by MarkerType. It attaches the goal
 * and danger limits, registers the marker with the marker manager and then asks the GUI to
 * refresh. Each marker kind reads its own part of State: the entity type for Build, Craft and
 * Research, the context action, or the work area id.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionSetUiMarker : ScenarioAction
    {
        private class State
        {
            public UiMarkerType MarkerType = UiMarkerType.Build;
            public string EntityType = null;
            /// <summary>
            /// NumContexts is the default value, and a ContextAction marker passes this field as it
            /// stands.
            /// </summary>
            public ContextActionType ContextAction = ContextActionType.NumContexts;
            public string WorkAreaId = null;
            public GoalRef ExcludedGoal = default(GoalRef);
            public GoalRef RequiredGoal = default(GoalRef);
            /// <summary>
            /// VeryHigh is the default limit handed to setMaxDangerLevel.
            /// </summary>
            public DangerLevel MaxDangerLevel = DangerLevel.VeryHigh;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            UiMarker uiMarker;
            switch (mState.MarkerType)
            {
                case UiMarkerType.Build:
                case UiMarkerType.Craft:
                    // Build and Craft resolve EntityType by id and reject an unknown id with a
                    // ScenarioDefinitionError.
                    EntityType entityType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById(mState.EntityType);
                    if (entityType == null)
                        throw new ScenarioDefinitionError("Trying to se marker with invalid entity type: " + mState.EntityType);
                    uiMarker = new UiMarker(mState.MarkerType, entityType);
                    break;
                case UiMarkerType.ContextAction:
                    uiMarker = new UiMarker(mState.MarkerType, mState.ContextAction);
                    break;
                case UiMarkerType.WorkArea:
                    // WorkArea markers require an id; the WorkAreaMaxPeople case below forwards
                    // WorkAreaId as it stands.
                    if (mState.WorkAreaId == null)
                        throw new ScenarioDefinitionError("Trying to se WorkArea marker without valid work area id");
                    uiMarker = new UiMarker(mState.MarkerType, mState.WorkAreaId);
                    break;
                case UiMarkerType.WorkAreaMaxPeople:
                    uiMarker = new UiMarker(mState.MarkerType, mState.WorkAreaId);
                    break;
                case UiMarkerType.Research:
                    // Research also resolves EntityType by id and passes the lookup result
                    // straight to the marker.
                    EntityType researchType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById(mState.EntityType);
                    uiMarker = new UiMarker(mState.MarkerType, researchType);
                    break;
                case UiMarkerType.SpeedUp:
                case UiMarkerType.PrimalVision:
                    // SpeedUp and PrimalVision carry no target, only the marker type.
                    uiMarker = new UiMarker(mState.MarkerType);
                    break;
                default:
                    // Any other MarkerType is a scenario definition error, so uiMarker is assigned
                    // on every path that reaches the setters below.
                    throw new ScenarioDefinitionError("Invalid MarkerType in ActionSetUiMarker");
            }
            // Goals and the danger level are set before the marker is registered. requestRefresh
            // comes last, so the GUI refresh follows the new marker being in place.
            uiMarker.setRequiredGoal(mState.RequiredGoal.Value);
            uiMarker.setExcludedGoal(mState.ExcludedGoal.Value);
            uiMarker.setMaxDangerLevel(mState.MaxDangerLevel);
            TransientSingleton<MarkerManager>.CurrentInstance.setUiMarker(uiMarker);
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
