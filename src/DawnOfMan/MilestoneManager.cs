/*
 * Checks the scenario's milestones one per tick, in turn, and records the ids of unlocked ones in
 * the saved state. Each unlock is also written to the player profile, which completes the scenario
 * once every milestone is recorded. KnowledgeManager is told of each unlock, and the profile is
 * then saved.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan 
{
    public class MilestoneManager : TransientSingleton<MilestoneManager>, SelfSerializable
    {
        private class SaveState
        {
            /// <summary>
            /// Stays null when the scenario has no milestones, and tick does nothing in that case.
            /// </summary>
            public List<string> MilestonesUnlocked;
        };

        private SaveState mSaveState = new SaveState();
        /// <summary>
        /// Kept outside the saved state, so after loading the round-robin starts again at the first
        /// milestone.
        /// </summary>
        public int mNextMilestoneToEvaluate = 0;

        public MilestoneManager() { }

        public void initState()
        {
            int numMilestones = Scenario.CurrentInstance.getMilestoneCount();
            if (numMilestones > 0)
            {
                mSaveState.MilestonesUnlocked = new List<string>();
            }
        }

        public void tick()
        {
           if (mSaveState.MilestonesUnlocked != null)
            {
                Milestone milestone = Scenario.CurrentInstance.getMilestone(mNextMilestoneToEvaluate);
                if (isMilestoneUnlocked(milestone) == false)
                {
                    if (milestone.evaluate())
                    {
                        onMilestoneUnlocked(milestone, mNextMilestoneToEvaluate);
                    }
                }

                // Moves to the next milestone in a cycle: with 3 milestones, index 2 goes back to
                // 0.
                mNextMilestoneToEvaluate = (mNextMilestoneToEvaluate + 1) % Scenario.CurrentInstance.getMilestoneCount();
            }
        }

        void onMilestoneUnlocked(Milestone milestone, int i)
        {
            mSaveState.MilestonesUnlocked.Add(milestone.getId());
            Profile profile = Profile.Instance;
            profile.unlockMilestone(Scenario.CurrentInstance.getId(), milestone.getId(), GameModeManager.CurrentInstance.getGameModeType());
            
            // The scenario is marked complete when the profile holds as many milestones for this
            // scenario as the scenario defines.
            if (Scenario.CurrentInstance.getMilestoneCount() == profile.getMilestoneCount(Scenario.CurrentInstance.getId()))
            {
                profile.completeScenario(Scenario.CurrentInstance.getId(), GameModeManager.CurrentInstance.getGameModeType());
            }
            KnowledgeManager.CurrentInstance.onMilestoneUnlocked(milestone);
            profile.save();
        }

        public bool isMilestoneUnlocked(Milestone milestone) {
            return mSaveState.MilestonesUnlocked.Contains(milestone.getId());
        }

        public override void destroy()
        {
            base.destroy();
            mSaveState = null;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }
    }
}
