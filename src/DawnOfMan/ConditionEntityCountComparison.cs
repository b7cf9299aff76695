/*
 * Compares a counted game value for an entity type against a configured number. The operator is
 * chosen by data and applied through Comparison.compare as count, then operator, then Value.
 * Deserialization rejects data that leaves Value unset.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionEntityCountComparison: LogicalCondition
{
    private class State
    {
        public EntityCountGameValue Counter = EntityCountGameValue.All;
        public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
        /// <summary>
        /// int.MaxValue marks Value as unspecified, and validate throws if it is still set after
        /// loading, so that number cannot serve as a real threshold.
        /// </summary>
        public int Value = int.MaxValue;
        /// <summary>
        /// Count matches no case in Comparison.compare, so data that omits Comparison makes
        /// evaluate throw.
        /// </summary>
        public ComparisonType Comparison = ComparisonType.Count;
    }
    private State mState = new State();
    
    public ConditionEntityCountComparison() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        return Comparison.compare(mState.Comparison, GameValue.getEntityCountGameValue(mState.Counter, mState.EntityType.Value), mState.Value);
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
        validate();
    }

    private void validate()
    {
        if (mState.Value == int.MaxValue) {	
            throw new ValidationException("Unspecified Value in EntityCountReached condition, with counter: " + mState.Counter);
        }
    }

    public EntityType getEntityType()
    {
        return mState.EntityType.Value;
    }
}
}
