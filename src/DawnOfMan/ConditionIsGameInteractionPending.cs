/*
 * Holds while the game GUI manager reports a pending interaction matching the configured
 * GameInteractionFlags value, which defaults to None. The check itself is delegated entirely to
 * GameGuiManager.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
public class ConditionIsGameInteractionPending: LogicalCondition
{
    private class State
    {
        public GameInteractionFlags Value = GameInteractionFlags.None;
    }
    private State mState = new State();
    
    public ConditionIsGameInteractionPending() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        return GameGuiManager.CurrentInstance.isGameInterationPending(mState.Value);
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
