/*
 * Checks whether a named game value currently equals a configured string: the Id is matched first
 * against IntGameValue names and then against StringGameValue names, and deserialize fills and
 * validates the private State so that evaluate can rely on both fields being set.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionValueEquals : LogicalCondition

    {
        private class State
        {
			public string Id = null;
			public string Value = null;
        }
        private State mState = new State();

        public ConditionValueEquals()
        {
        }
	
        /// <summary>
        /// Integer values are compared as text, so a Population of 12 matches Value "12" but not
        /// "012". IsDefined and Parse match enum names case-sensitively, and an Id found in neither
        /// enum throws instead of returning false.
        /// </summary>
        public override bool evaluate(EventReason eventReason)
        {
            if(System.Enum.IsDefined(typeof(IntGameValue), mState.Id)) 
            {
                IntGameValue gameValue = (IntGameValue)System.Enum.Parse(typeof(IntGameValue), mState.Id);
                return GameValue.getIntGameValue(gameValue).ToString() == mState.Value;
            }
            else if(System.Enum.IsDefined(typeof(StringGameValue), mState.Id)) 
            {
                StringGameValue gameValue = (StringGameValue)System.Enum.Parse(typeof(StringGameValue), mState.Id);
                return GameValue.getStringGameValue(gameValue) == mState.Value;
            }
            else throw new System.Exception("Unknown game value id: " + mState.Id);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            validate();
        }

		public void validate()
		{
			if (mState.Id == null) {
				throw new ValidationException("Unspecified Id in ValueEquals condition");
			}
			if (mState.Value == null) {
				throw new ValidationException("Unspecified Value in ValueEquals condition");
			}
		}
    }
}
