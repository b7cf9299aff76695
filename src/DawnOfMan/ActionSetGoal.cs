/*
 * Scenario action that makes a goal id the current goal and then notifies the event manager.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetGoal : ScenarioAction
    {
        private class State
        {
            public string Id = null;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // The goal is set before onGoalSet is raised, so the notification always follows the
            // change.
            TransientSingleton<GoalManager>.CurrentInstance.setGoal(new GoalRef(mState.Id));
            TransientSingleton<EventManager>.CurrentInstance.onGoalSet();
        }
    }
}
