/*
 * Scenario action that ends the game, first recording the scenario as completed in the player
 * profile when Success is set.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionQuitGame : ScenarioAction
    {
        private class State
        {
            public bool Success = true;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            // Completion is recorded under the id of the current Scenario singleton and the active
            // game mode type, and the profile is saved before the quit request. With Success
            // false, the game quits without recording anything.
            if (mState.Success)
            {
                Singleton<Profile>.Instance.completeScenario(TransientSingleton<Scenario>.CurrentInstance.getId(), TransientSingleton<GameModeManager>.CurrentInstance.getGameModeType());
                Singleton<Profile>.Instance.save();
            }
            TransientSingleton<GameGuiManager>.CurrentInstance.requestQuitGame();
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
