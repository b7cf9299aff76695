/*
 * Scenario action that passes a full set of deserialized raid parameters to the attack manager in
 * one call. Raider entity types are required, and every other field has a default.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetRaider : ScenarioAction
    {
        private class State
        {
            public Era Era = Era.Paleolithic;
            /// <summary>
            /// HardcoreTimer defaults to float.MaxValue seconds. The timing defaults are a one
            /// game-year grace period, a 1.5-year period and a 0.5-year variance.
            /// </summary>
            public TimeValue HardcoreTimer = new TimeValue(float.MaxValue, TimeUnit.Seconds);
            public EntityTypeRef<PhysicalEntityType>[] EntityTypes = null;
            public int Min = 1;
            public int Max = 1;
            public int ExtraRaiderPerPopulation = 0;
            public TimeValue GracePeriod = new TimeValue(1f, TimeUnit.GameYear);
            public TimeValue Period = new TimeValue(1.5f, TimeUnit.GameYear);
            public TimeValue Variance = new TimeValue(0.5f, TimeUnit.GameYear);
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            // EntityTypes has no default, so a scenario that omits it fails here with a
            // GameException before any raid setting is changed.
            if (mState.EntityTypes == null)
                throw new GameException("Raid parameters EntityTypes is not set");
            TransientSingleton<AttackManager>.CurrentInstance.setRaidParameters(
                mState.Era, mState.HardcoreTimer, mState.EntityTypes, mState.Min, mState.Max,
                mState.ExtraRaiderPerPopulation, mState.GracePeriod, mState.Period, mState.Variance);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
