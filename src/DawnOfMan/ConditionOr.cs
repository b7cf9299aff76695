/*
 * Logical OR over a deserialized array of sub-conditions, each evaluated with the caller's event
 * reason. It returns true at the first one that holds, and false for an empty array.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionOr: LogicalCondition
{
    private class State
    {
        public LogicalCondition[] SubConditions = null;
    }
    private State mState = new State();
    
    public ConditionOr() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // SubConditions stays null until deserialize fills it, so evaluate needs loaded data.
        int subConditionCount = mState.SubConditions.Length;
        for (int subConditionIndex = 0; subConditionIndex < subConditionCount; ++subConditionIndex) {
            if (mState.SubConditions[subConditionIndex].evaluate(eventReason)) {
                return true;
            }
        }
        return false;
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
