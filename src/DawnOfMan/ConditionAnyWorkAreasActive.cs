/*
 * Holds while the task manager reports an active work area with the configured id. MaxWorkers is
 * passed along and defaults to 1 when the data omits it.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionAnyWorkAreasActive: LogicalCondition
{
    private class State
    {
        public string WorkAreaId = null;
        public int MaxWorkers = 1;
    }
    private State mState = new State();

    public ConditionAnyWorkAreasActive() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        return TaskManager.CurrentInstance.anyWorkAreas(mState.WorkAreaId, mState.MaxWorkers);
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
