/*
 * Holds while the human with the configured name exists and is alive.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionIsAlive: LogicalCondition
{
    private class State
    {
        public string Name = null;
    }
    private State mState = new State();
    private Human mHuman;
    
    public ConditionIsAlive() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // The name lookup repeats on each evaluation until it finds someone. After that the found
        // human is kept and only its alive state is checked.
        if (mHuman == null) {
            mHuman = EntityManager.CurrentInstance.findNamed(mState.Name);
        }
        return mHuman != null && mHuman.isAlive();
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
