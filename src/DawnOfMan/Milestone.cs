/*
 * Is a scenario milestone made of an id and a condition, both read from the scenario definition.
 * MilestoneManager calls evaluate to decide when it unlocks, and nothing is written back when
 * saving.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class Milestone : SelfSerializable
    {
        class State
        {
            public string Id = null;
            public LogicalCondition Condition = null;
        }

        private State mState = new State();
        
        public Milestone() { }

        public bool evaluate()
        {
            return mState.Condition.evaluate(EventReason.Update);
        }

        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
        }

        virtual public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getId() { return mState.Id; }

        /// <summary>
        /// Returns the entity type only when the condition is an entity count condition over a
        /// physical entity type, and null in every other case.
        /// </summary>
        public PhysicalEntityType getRelevantPhysicalEntity() {
            ConditionEntityCountReached countCondition = mState.Condition as ConditionEntityCountReached;
            if (countCondition != null)
            {
                PhysicalEntityType e = countCondition.getEntityType() as PhysicalEntityType;
                if (e != null)
                    return e;
            }
            return null;
        }
    }
}
