/*
 * Starts a raider attack of the deserialized Amount through AttackManager when the scenario runs
 * this action.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ActionTriggerRaiderAttack : ScenarioAction
    {
        class State
        {
            public int Amount = 1;
        }

        private readonly State mState = new State();

        public ActionTriggerRaiderAttack() { }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            AttackManager.CurrentInstance.launchRaiderAttack(mState.Amount);
        }
    };
}
