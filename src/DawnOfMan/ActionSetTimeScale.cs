/*
 * Scenario action that picks a game time scale from a fixed table, using a deserialized index.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionSetTimeScale : ScenarioAction
    {
        /// <summary>
        /// Selectable time scales, indexed by State.Index.
        /// </summary>
        static readonly float[] TimeScales = {0f, 1f, 2f, 4f, 8f};

        private class State
        {
            public int Index = 0;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            // The index is clamped to the table, so 7 selects 8 and -1 selects 0, while an index
            // of 2 gives a scale of 2.
            TransientSingleton<TimeManager>.CurrentInstance.setTimeScale(TimeScales[Mathf.Clamp(mState.Index, 0, TimeScales.Length-1)]);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
