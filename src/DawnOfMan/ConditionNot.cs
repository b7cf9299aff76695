/*
 * Inverts a single deserialized sub-condition and passes the event reason through unchanged.
 * SubCondition is null until deserialize runs, so evaluation needs loaded data.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionNot: LogicalCondition
{
    private class State
    {
        public LogicalCondition SubCondition = null;
    }
    private State mState = new State();
    
    public ConditionNot() {
    }
  
    public override bool evaluate(EventReason eventReason)
    {
        return !mState.SubCondition.evaluate(eventReason);
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
