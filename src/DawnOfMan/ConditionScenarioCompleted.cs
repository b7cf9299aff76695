/*
 * Holds when the player profile records the configured scenario id as completed in the configured
 * game mode, which defaults to Normal. It reads profile data rather than the state of the running
 * game.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionScenarioCompleted: LogicalCondition
{
    private class State
    {
        public string Id = "";
        public GameModeType GameMode = GameModeType.Normal;
    }
    private State mState = new State();

    public ConditionScenarioCompleted() {
    }

    public override bool evaluate(EventReason eventReason)
    {
        return Singleton<Profile>.Instance.isCompleted(mState.Id, mState.GameMode);
    }

    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
