/*
 * Holds once a counted game value for an entity type reaches at least Value; for example, a count
 * of 10 satisfies a Value of 10. Loading fails when Value is left unset.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionEntityCountReached: LogicalCondition
{
    private class State
    {
        public EntityCountGameValue Counter = EntityCountGameValue.All;
        public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
        /// <summary>
        /// int.MaxValue is the unset marker checked by validate, so it cannot be used as an actual
        /// target.
        /// </summary>
        public int Value = int.MaxValue;
    }
    private State mState = new State();
    
    public ConditionEntityCountReached() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        return GameValue.getEntityCountGameValue(mState.Counter, mState.EntityType.Value) >= mState.Value;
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
