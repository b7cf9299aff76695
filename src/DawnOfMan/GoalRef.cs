/*
 * Refers to a scenario Goal by its id and looks up the Goal object the first time Value is read.
 * It turns to and from a string as just the id for serialization.
 */
using MeldeMex;
using System;

namespace DawnOfMan
{
    public struct GoalRef : StringSerializable
    {
        private Goal mGoal;
        private string mId;

        public GoalRef(string id)
        {
            mId = id;
            mGoal = null;
        }

        public Goal Value {
            get {
                // Lookup by id in the current scenario. An unknown id throws, and a null id
                // returns null without any lookup.
                if (mGoal == null && mId != null)
                {
                    int index = Scenario.CurrentInstance.findGoalIndex(mId);
                    if (index < 0)
                        throw new Exception("Could not find goal with id: " + mId);
                    mGoal = Scenario.CurrentInstance.getGoals()[index];
                }
                return mGoal;
            }
            set {
                mId = null;
                if (value != null)
                    mId = value.getId();
                mGoal = value;
            }
        }

        public string toString()
        {
            return mId;
        }

        public void fromString(string str)
        {
            // An empty or null string leaves no id, and the cached goal is always cleared so the
            // next read looks up again.
            mId = null;
            if (str != null && str.Length > 0)
                mId = str;
            mGoal = null;
        }
    };
}
