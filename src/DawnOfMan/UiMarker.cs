/*
 * Describes one interface hint and decides whether it should show now. isValid combines goal
 * conditions with per-type checks on the game speed and on the danger level of the current
 * selection. A SpeedUp marker also drives the goal manager's speed hint, once when built with the
 * type-only constructor and again on each tick.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// A goal-gated interface hint. Which identifying field is set depends on the constructor used.
    /// ContextActionType defaults to NumContexts, which matches no real action.
    /// </summary>
    public class UiMarker : SelfSerializable
    {
        private class SaveState
        {
            public UiMarkerType MarkerType;
            public EntityTypeRef<EntityType> EntityType;
            public string WorkAreaId;
            public ContextActionType ContextActionType = ContextActionType.NumContexts;
            public GoalRef RequiredGoal = new GoalRef();
            public GoalRef ExcludedGoal = new GoalRef();
            /// <summary>
            /// Context-action markers are invalid while any selected entity is more dangerous than
            /// this cap, which defaults to VeryHigh.
            /// </summary>
            public DangerLevel MaxDangerLevel = DangerLevel.VeryHigh;
        }

        private SaveState mSaveState = new SaveState();

        public UiMarker()
        {
        }

        /// <summary>
        /// The only constructor that calls updateSpeedHint, which acts only for SpeedUp markers.
        /// </summary>
        public UiMarker(UiMarkerType type)
        {
            mSaveState.MarkerType = type;
            updateSpeedHint();
        }

        public UiMarker(UiMarkerType type, EntityType entityType)
        {
            mSaveState.MarkerType = type;
            mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
        }

        public UiMarker(UiMarkerType type, ContextActionType contextActionType)
        {
            mSaveState.MarkerType = type;
            mSaveState.ContextActionType = contextActionType;
        }

        public UiMarker(UiMarkerType type, string workAreaType)
        {
            mSaveState.MarkerType = type;
            mSaveState.WorkAreaId = workAreaType;
        }

        public UiMarkerType getType()
        {
            return mSaveState.MarkerType;
        }

        public EntityType getEntityType()
        {
            return mSaveState.EntityType.Value;
        }

        public ContextActionType getContextActionType()
        {
            return mSaveState.ContextActionType;
        }

        public string getWorkAreaId()
        {
            return mSaveState.WorkAreaId;
        }

        public void setRequiredGoal(Goal goal)
        {
            mSaveState.RequiredGoal.Value = goal;
        }

        public void setExcludedGoal(Goal goal)
        {
            mSaveState.ExcludedGoal.Value = goal;
        }

        public void setMaxDangerLevel(DangerLevel dangerLevel)
        {
            mSaveState.MaxDangerLevel = dangerLevel;
        }

        public bool isValid()
        {
            // As in LocationMarker, the marker counts as valid only once ExcludedGoal has been
            // completed.
            if (mSaveState.ExcludedGoal.Value != null)
            {
                if (!TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.ExcludedGoal.Value))
                {
                    return false;
                }
            }
                        
            if(mSaveState.MarkerType == UiMarkerType.SpeedUp)
            {
                // SpeedUp returns here, so its RequiredGoal is never checked. It is valid while
                // time runs at normal speed or slower: a time scale of 1 is valid and 2 is not.
                return TransientSingleton<TimeManager>.CurrentInstance.getTimeScale() <= 1;
            }
            else if(mSaveState.MarkerType == UiMarkerType.ContextAction)
            {
                Selection selection = TransientSingleton<Selection>.CurrentInstance;
                int count = selection.getCount();
                // An empty selection passes this check.
                for (int i = 0; i < count; i++)
                {
                    if (selection.getEntity(i).getDangerLevel() > mSaveState.MaxDangerLevel)
                    {
                        return false;
                    }
                }
            }

            return mSaveState.RequiredGoal.Value == null || !TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.RequiredGoal.Value);
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public void tick()
        {
            // Called from MarkerManager.tick; it does nothing for marker types other than SpeedUp.
            updateSpeedHint();
        }

        /// <summary>
        /// Keeps the goal manager's hint in sync with this marker. The hint is set only when no
        /// other hint is active, and it is cleared when the marker becomes invalid. Clearing only
        /// happens while the active hint is the speed hint.
        /// </summary>
        private void updateSpeedHint()
        {
            if (mSaveState.MarkerType == UiMarkerType.SpeedUp)
            {
                string hintId = TransientSingleton<GoalManager>.CurrentInstance.getHintId();
                if (hintId == null)
                {
                    if (isValid())
                    {
                        TransientSingleton<GoalManager>.CurrentInstance.setHintId("speed_hint");
                    }
                }
                else
                {
                    if (hintId == "speed_hint" && !isValid())
                    {
                        TransientSingleton<GoalManager>.CurrentInstance.setHintId(null);
                    }
                }
            }
        }
    }
}
