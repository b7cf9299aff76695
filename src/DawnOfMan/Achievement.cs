/*
 * Holds one achievement definition read by the deserializer: an id, an optional scenario category
 * and a logical condition. evaluate passes only when the current scenario matches the category and
 * the condition holds for an update, and the display name and description are string-list keys
 * built from the id.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class Achievement : SelfSerializable
	{
		private class State
		{
			public string Id = null;

			/// <summary>
			/// Count means any category: the scenario check then passes even with no current
			/// scenario.
			/// </summary>
			public ScenarioCategory	ScenarioCategory = ScenarioCategory.Count;
			public LogicalCondition	Condition = null;
		}

		private State mState = new State();

		public Achievement()
		{
		}

		public bool evaluate()
		{
			if (mState.Condition != null)
			{
				return evaluateScenarioCategory() && mState.Condition.evaluate(EventReason.Update);
			}
			return false;
		}

		private bool evaluateScenarioCategory()
		{
			if (mState.ScenarioCategory == ScenarioCategory.Count)
			{
				return true;
			}
			else
			{
				if (Scenario.CurrentInstance != null)
				{
					if (Scenario.CurrentInstance.getCategory() == mState.ScenarioCategory)
					{
						return	true;
					}
				}
				return	false;
			}
		}

		public void serialize(Serializer serializer, SerializerState serialzerState)
		{
		}

		public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		public string getId()
		{
			return	mState.Id;
		}

		public string getName()
		{
			return	StringList.get("achievement_" + mState.Id);
		}

		public string getDescription()
		{
			return	StringList.get("achievement_" + mState.Id + "_description");
		}
	}
}
