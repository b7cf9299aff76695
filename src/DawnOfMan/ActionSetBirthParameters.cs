/*
 * Scenario action that forwards two deserialized birth chance factors to the settlement manager in
 * one call.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetBirthParameters : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// The defaults are 150 for the start-population factor and 100 for the
            /// doubling-population factor. These are what run passes unless deserialization
            /// replaces them.
            /// </summary>
            public int ChanceFactorStartPopulation = 150;
            public int ChanceFactorDoublingPopulation = 100;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setBirthParamaters(mState.ChanceFactorStartPopulation, mState.ChanceFactorDoublingPopulation);
        }
    }
}
