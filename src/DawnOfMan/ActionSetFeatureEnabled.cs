/*
 * Scenario action that switches one gameplay feature on or off. The deserialized Feature decides
 * which manager receives the boolean Value.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetFeatureEnabled : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Count is the default and no case handles it, so without a configured Feature run
            /// does nothing.
            /// </summary>
            public Feature Feature = Feature.Count;
            public bool Value = false;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Hints, Warnings, Knowledge and TameableAnimalSpawn each go to a different manager.
            // Any other Feature value falls through the switch and is ignored silently.
            switch (mState.Feature)
            {
                case Feature.Hints:
                    TransientSingleton<HintManager>.CurrentInstance.setEnabled(mState.Value);
                    break;
                case Feature.Warnings:
                    TransientSingleton<WarningManager>.CurrentInstance.setEnabled(mState.Value);
                    break;
                case Feature.Knowledge:
                    TransientSingleton<KnowledgeManager>.CurrentInstance.setKnowledgeEnabled(mState.Value);
                    break;
                case Feature.TameableAnimalSpawn:
                    TransientSingleton<FaunaManager>.CurrentInstance.setTameableAnimalSpawn(mState.Value);
                    break;
            }
        }
    }
}
