using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Is a scenario objective whose state is read from the scenario definition and never written
    /// back. Completion is decided by evaluate, with GoalManager keeping the completed flag.
    /// </summary>
    public class Goal : SelfSerializable
    {
        class State
        {
            public string Id = null;
            public GoalRef RequiredGoal = new GoalRef();
            public LogicalCondition Condition = null;
            public bool ShowStatus = true;
        }

        private State mState = new State();
        
        public Goal() { }

        public bool evaluate()
        {
            // A goal that depends on another cannot complete until GoalManager reports the
            // required goal as completed.
            if (mState.RequiredGoal.Value != null)
            {
                if (!GoalManager.CurrentInstance.isGoalCompleted(mState.RequiredGoal.Value))
                    return false;
            }
            // The condition is required here; the Update reason is passed in the same way as for
            // milestones.
            return mState.Condition.evaluate(EventReason.Update);
        }

        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
            // don't need to save it
        }

        virtual public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getId() { return mState.Id; }

        public bool hasToShowStatus()
        {
            return mState.ShowStatus;
        }
    }
}
