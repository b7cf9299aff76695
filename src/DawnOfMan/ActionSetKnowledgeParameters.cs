/*
 * Scenario action that sets the knowledge manager's tech cost multiplier from scenario data.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetKnowledgeParameters : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// The default multiplier is 1, and run forwards whatever value is deserialized without
            /// clamping it.
            /// </summary>
            public float TechCostMultiplier = 1f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<KnowledgeManager>.CurrentInstance.setKnowledgeParameters(mState.TechCostMultiplier);
        }
    }
}
