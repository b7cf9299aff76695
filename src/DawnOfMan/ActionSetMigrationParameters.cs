/*
 * Scenario action that hands migration settings to the settlement manager in one call.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetMigrationParameters : ScenarioAction
    {
        private class State
        {
            public int Min = 1;
            public int Max = 1;
            public TimeValue Period = new TimeValue(1f, TimeUnit.GameYear);
            public int DecreaseStartPopulation = 50;
            public int DecreasehalfingPopulation = 50;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Period is passed as the TimeValue object itself, not its Value. The defaults are a
            // Min and Max of 1, a one game-year Period, and 50 for both decrease settings.
            TransientSingleton<SettlementManager>.CurrentInstance.setMigrationParameters(mState.Min, mState.Max, mState.Period, mState.DecreaseStartPopulation, mState.DecreasehalfingPopulation);
        }
    }
}
