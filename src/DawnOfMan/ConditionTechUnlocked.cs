/*
 * Holds when either one required technology or every technology in a list is unlocked, as reported
 * by the entity manager.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionTechUnlocked: LogicalCondition
{
    private class State
    {
        public EntityTypeRef<TechType> Tech = new EntityTypeRef<TechType>();
        public EntityTypeRef<TechType>[] Techs = null;
    }
    private State mState = new State();

    public ConditionTechUnlocked() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // A single Tech takes precedence: when it resolves, Techs is ignored entirely. With
        // neither set the condition is false, while an empty Techs array yields true.
        if (mState.Tech.Value != null) {
            return EntityManager.CurrentInstance.isTechUnlocked(mState.Tech.Value);
        }
        else if (mState.Techs != null) {
            int techCount = mState.Techs.Length;
            for (int techIndex = 0; techIndex < techCount; ++techIndex) {
                if (!EntityManager.CurrentInstance.isTechUnlocked(mState.Techs[techIndex].Value)) {
                    return false;
                }
            }
            return true;
        }
        else {
            return false;
        }
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
