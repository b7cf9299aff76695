/*
 * Scenario action that passes a deserialized set of entity types, buildable categories and two
 * hide switches to the GUI manager's hideUI in a single call.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionHideUi : ScenarioAction
    {
        private class State
        {
            public EntityTypeRef<EntityType>[] EntityTypes = null;
            public BuildableCategory[] BuildableCategories = null;
            /// <summary>
            /// Both switches default to false and both arrays to null, so an action with no fields
            /// set forwards nulls and false to hideUI.
            /// </summary>
            public bool HideDisabledUi = false;
            public bool HideQuickPanels = false;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.hideUI(mState.EntityTypes, mState.BuildableCategories, mState.HideDisabledUi, mState.HideQuickPanels);
        }
    }
}
