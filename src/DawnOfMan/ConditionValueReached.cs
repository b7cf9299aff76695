/*
 * Checks whether an integer or float game value has reached a configured threshold, read as value
 * >= Value; deserialize fills and validates the State, and an Id outside both enums makes evaluate
 * return false.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionValueReached : LogicalCondition

    {
        private class State
        {
            public string Id = null;
			/// <summary>
			/// int.MaxValue marks an unset threshold for validate, so that exact number cannot
			/// serve as a real threshold.
			/// </summary>
			public int Value = int.MaxValue;
        }
        private State mState = new State();

        public ConditionValueReached()
        {
        }
	
        public override bool evaluate(EventReason eventReason)
        {
            if(System.Enum.IsDefined(typeof(IntGameValue), mState.Id)) 
            {
                IntGameValue gameValue = (IntGameValue)System.Enum.Parse(typeof(IntGameValue), mState.Id);
                int value = GameValue.getIntGameValue(gameValue);
                return value >= mState.Value;
            }
            else if(System.Enum.IsDefined(typeof(FloatGameValue), mState.Id)) 
            {
                FloatGameValue gameValue = (FloatGameValue)System.Enum.Parse(typeof(FloatGameValue), mState.Id);
                float value = GameValue.getFloatGameValue(gameValue);
                // The int threshold is widened to float, so a CameraDistanceMoved of 12.5 against
                // Value 12 gives true.
                return value >= mState.Value;
            }
            else return false;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            validate();
        }

		private void validate()
		{
			if (mState.Id == null) {
				throw new ValidationException("Unspecified Id in ValueReached condition");
			}
			if (mState.Value == int.MaxValue) {
				throw new ValidationException("Unspecified Value in ValueReached condition, with id: " + mState.Id);
			}
		}
    }
}
