/*
 * Scenario action that sets the settlement manager's trader period from a deserialized TimeValue.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetTraderPeriod : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Defaults to zero seconds, and run forwards the TimeValue itself rather than its
            /// Value.
            /// </summary>
            public TimeValue Value = new TimeValue(0f, TimeUnit.Seconds);
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setTraderPeriod(mState.Value);
        }
    }
}
