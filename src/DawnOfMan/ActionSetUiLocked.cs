/*
 * Scenario action that applies a deserialized set of lock flags to the game GUI.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetUiLocked : ScenarioAction
    {
        private class State
        {
            public LockFlags LockFlags = LockFlags.None;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // The flags are passed as one value, so an action with no flags configured sends
            // LockFlags.None.
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiLockFlags(mState.LockFlags);
        }
    }
}
