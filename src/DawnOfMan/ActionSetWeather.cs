/*
 * Scenario action that sets the current weather on the season manager from scenario data.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetWeather : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Sunny is used unless deserialization supplies another Weather.
            /// </summary>
            public Weather Value = Weather.Sunny;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            TransientSingleton<SeasonManager>.CurrentInstance.setWeather(mState.Value);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
