/*
 * Holds the active goals and their completed flags, plus a hint id, all saved with the game.
 * setGoal, clearGoals and setHintId change the list or the hint and refresh the goals panel.
 * update rechecks unfinished goals and marks the ones whose conditions now pass. EventManager and
 * Goal ask it whether goals are pending or completed.
 */
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan
{
    /// <summary>
    /// A goal reference paired with its completed flag. The flag is only ever set to true, by
    /// GoalManager.evaluate.
    /// </summary>
    public class GoalData
    {
        public GoalData() { }
        public GoalData(GoalRef goal) { Goal = goal; }
        public GoalRef Goal;
        public bool Completed = false;
    };

    public class GoalManager : TransientSingleton<GoalManager>, SelfSerializable
    {
        class State
        {
            public List<GoalData> CurrentGoals = new List<GoalData>();
            public string HintId = null;
        };

        private State mState = new State();


        public GoalManager() { }

        public void init() {
            // Shows the panel again after loading, only when saved goals exist.
            if (mState.CurrentGoals.Count > 0)
            {
                GameGuiManager.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
            }
        }

        public void update() {
            evaluate();
        }

        public void evaluate() {
            for(int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (!mState.CurrentGoals[i].Completed)
                {
                    // Only unfinished goals are evaluated. Each goal that completes refreshes the
                    // panel right away, so several goals finishing in one update refresh it
                    // several times.
                    if (mState.CurrentGoals[i].Goal.Value.evaluate())
                    {
                        mState.CurrentGoals[i].Completed = true;
                        GameGuiManager.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
                        GameGuiManager.CurrentInstance.requestRefresh();
                    }
                }
            }
        }

        public void setGoal(GoalRef goal)
        {
            mState.CurrentGoals.Add(new GoalData(goal));
            GameGuiManager.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
        }

        public void clearGoals()
        {
            mState.CurrentGoals.Clear();
            mState.HintId = null;
            GameGuiManager.CurrentInstance.hideGoalsPanel();
        }

        public bool anyPendingGoals()
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (!mState.CurrentGoals[i].Completed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when every other goal is completed and the given goal is still open. It is also
        /// true when the goal is not in the list and all listed goals are done. For example, goals
        /// A (done) and B (open) give true for B and false for A.
        /// </summary>
        public bool isOnlyGoalLeft(Goal goal)
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (mState.CurrentGoals[i].Goal.Value != goal && !mState.CurrentGoals[i].Completed)
                    return false;
                if (mState.CurrentGoals[i].Goal.Value == goal && mState.CurrentGoals[i].Completed)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A goal that is not in the current list counts as not completed.
        /// </summary>
        public bool isGoalCompleted(Goal goal)
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (mState.CurrentGoals[i].Goal.Value == goal)
                    return mState.CurrentGoals[i].Completed;
            }
            return false;
        }

        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
            serializer.serialize(mState, serialzerState);
        }

        virtual public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getHintId() { return mState.HintId; }

        public void setHintId(string id)
        {
            mState.HintId = id;
            GameGuiManager.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
        }
    }
}
