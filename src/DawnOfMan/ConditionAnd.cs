/*
 * Logical AND over a deserialized array of sub-conditions. It returns false at the first
 * sub-condition that fails, and an empty array yields true.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionAnd: LogicalCondition
{
    private class State
    {
        public LogicalCondition[] SubConditions = null;
    }
    private State mState = new State();
    
    public ConditionAnd() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // SubConditions stays null until deserialize fills it, so evaluate needs loaded data.
        int subConditionCount = mState.SubConditions.Length;
        for (int subConditionIndex = 0; subConditionIndex < subConditionCount; ++subConditionIndex) {
            if (!mState.SubConditions[subConditionIndex].evaluate(EventReason.Update)) {
                return false;
            }
        }
        return true;
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
