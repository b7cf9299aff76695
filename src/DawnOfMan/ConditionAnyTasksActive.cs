/*
 * Holds while the task manager reports any task of the configured type with at least MinPerformers
 * performers.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionAnyTasksActive: LogicalCondition
{
    private class State
    {
        public string TaskType = null;
        public int MinPerformers = 0;
    }
    private State mState = new State();
    
    public ConditionAnyTasksActive()
    {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // The stored type gets a "Task" prefix before lookup, so a configured "X" is looked up as
        // "TaskX".
        return TaskManager.CurrentInstance.anyTasks("Task" + mState.TaskType, mState.MinPerformers);
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
