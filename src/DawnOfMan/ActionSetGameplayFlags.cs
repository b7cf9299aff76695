/*
 * Scenario action that sets the settlement's gameplay flags together with a controllable animal
 * type.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetGameplayFlags : ScenarioAction
    {
        private class State
        {
            public GameplayFlags Flags = GameplayFlags.None;
            public EntityTypeRef<AnimalType> ControllableAnimal = default(EntityTypeRef<AnimalType>);
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Flags and the resolved animal type go in a single call, so both are set together.
            // When unconfigured, this passes None and the Value of a default reference.
            TransientSingleton<SettlementManager>.CurrentInstance.setGameplayFlags(mState.Flags, mState.ControllableAnimal.Value);
        }
    }
}
