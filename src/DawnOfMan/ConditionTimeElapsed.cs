/*
 * Holds once the selected game timer, which defaults to real time, reaches the configured
 * duration.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionTimeElapsed: LogicalCondition
{
    private class State
    {
        public TimeGameValue Timer = TimeGameValue.RealTime;
        public TimeValue Value = new TimeValue(0f, TimeUnit.Seconds);
    }
    private State mState = new State();

    public ConditionTimeElapsed() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        // Compares the timer reading directly with the Value field of the stored TimeValue.
        return GameValue.getTimeGameValue(mState.Timer) >= mState.Value.Value;
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }

    /// <summary>
    /// Treats a zero Value as unspecified and throws, so zero cannot be used as a real duration
    /// here.
    /// </summary>
    public void validate()
    {
        if (mState.Value.Value == 0f) {	
            throw new ValidationException("Unspecified Value in TimeElapsed condition");
        }
    }
}
}
