/*
 * Scenario action that sets the disease timing and the chance per individual on the disease
 * manager from deserialized values.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetDiseaseParameters : ScenarioAction
    {
        private class State
        {
            public TimeValue Period = new TimeValue(1.5f, TimeUnit.GameYear);
            public TimeValue Variance = new TimeValue(0.5f, TimeUnit.GameYear);
            public float IndividualDiseaseChance = 0.5f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Period and Variance are passed as their Value numbers, not as TimeValue objects.
            // With the defaults, that is the Value of 1.5 game years, the Value of 0.5 game years
            // and a chance of 0.5.
            TransientSingleton<DiseaseManager>.CurrentInstance.setDiseaseParameters(
                    mState.Period.Value,
                    mState.Variance.Value,
                    mState.IndividualDiseaseChance);
        }
    }
}
