/*
 * Scenario action that sets the season manager's time of year from a deserialized float.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetTimeOfYear : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Defaults to 0, and the value goes to setTimeOfYear with no range check in this
            /// class.
            /// </summary>
            public float Value = 0f;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            TransientSingleton<SeasonManager>.CurrentInstance.setTimeOfYear(mState.Value);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
