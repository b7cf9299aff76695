/*
 * Holds once the knowledge manager's current era is at or beyond the configured era. This relies
 * on the declaration order of the Era enum.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionEraUnlocked: LogicalCondition
{
    private class State
    {
        public Era Era = Era.Count;
    }
    private State mState = new State();

    public ConditionEraUnlocked() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        return KnowledgeManager.CurrentInstance.getEra() >= mState.Era;
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
