/*
 * Scenario action that applies one Min, Max and EraFactors setting on the fauna manager. The
 * setting is applied to a single AnimalType, to a list of AnimalTypes, or to both when both are
 * given.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetAnimalPopulation : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// The single reference and the array are independent: either, both or neither may be
            /// set, and run handles each on its own.
            /// </summary>
            public EntityTypeRef<AnimalType> AnimalType = default(EntityTypeRef<AnimalType>);
            public EntityTypeRef<AnimalType>[] AnimalTypes = null;
            public int Min = 0;
            public int Max = 0;
            public float[] EraFactors = null;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            // The single reference is skipped when it resolves to null, as the default reference
            // does.
            if (mState.AnimalType.Value != null)
            {
                TransientSingleton<FaunaManager>.CurrentInstance.setAnimalPopulation(
                    mState.AnimalType.Value, mState.Min, mState.Max,
                    mState.EraFactors);
            }

            if (mState.AnimalTypes != null)
            {
                // Each listed type gets the same Min, Max and EraFactors. A type named both singly
                // and in the list is set twice with identical values.
                for (int i = 0; i < mState.AnimalTypes.Length; i++)
                {
                    TransientSingleton<FaunaManager>.CurrentInstance.setAnimalPopulation(
                        mState.AnimalTypes[i].Value, mState.Min, mState.Max,
                        mState.EraFactors);
                }
            }
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
