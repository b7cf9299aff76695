/*
 * Scenario action that shows a message dialog whose title and text are string-list keys, then
 * notifies the event manager that a message was shown.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionShowMessage : ScenarioAction
    {
        private class State
        {
            public string Title = "";
            public string Text = "";
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
        
        public override void run(Scenario scenario)
        {
            // The text key is looked up first and the result is run through StringReplacer with
            // the Controls flag.
            string text = StringReplacer.replace(StringList.get(mState.Text), ReplacementFlags.Controls);
            // Each newline in the text is doubled before trimming, so a, newline, b shows a blank
            // line between a and b. The title is only looked up, with no replacement.
            TransientSingleton<GameGuiManager>.CurrentInstance.showMessageDialog(StringList.get(mState.Title), text.Replace("\n", "\n\n").Trim());
            TransientSingleton<EventManager>.CurrentInstance.onShowMessage();
        }
    }
}
