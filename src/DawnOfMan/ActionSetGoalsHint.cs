/*
 * Scenario action that hands a deserialized hint id to the goal manager.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetGoalsHint : ScenarioAction
    {
        private class State
        {
            public string Value = null;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Value defaults to null and is forwarded unchanged when the scenario does not set it.
            TransientSingleton<GoalManager>.CurrentInstance.setHintId(mState.Value);
        }
    }
}
