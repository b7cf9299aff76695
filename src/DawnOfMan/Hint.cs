/*
 * Shows one-off gameplay hints. The conditions come from a data file, and the saved state records
 * which hints have been shown. HintManager.init loads the Hint definitions, tick tests one hint
 * per call in a loop over the list, and showHint records the id and posts a log message titled by
 * the help topic with the same id, so each hint id must match a HelpManager topic. Only the
 * enabled flag and the shown-hint list are saved.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Definitions live in mState and come from data; mSaveState holds the player's progress and is
    /// the only part written by serialize.
    /// </summary>
    public class HintManager : TransientSingleton<HintManager>, SelfSerializable
    {
        private class State
        {
            public Hint[] Hints = null;
        }

        private class SaveState
        {
            public bool Enabled = false;
            public List<string> ShownHints = new List<string>();
        }

        private State mState = new State();
        private SaveState mSaveState = new SaveState();
        /// <summary>
        /// Round-robin index into the hint list: one hint is checked per tick, so with 20 hints
        /// each is checked every 20 ticks.
        /// </summary>
        private int mNextHintToCheck = 0;

        public HintManager()
        {
        }

        /// <summary>
        /// LogicalCondition types must be registered with the deserializer before deserialize runs,
        /// so the conditions in the definitions can be read.
        /// </summary>
        public void init()
        {
            Deserializer deserializer = new Deserializer("Main/Hints/hint_definitions");
            LogicalCondition.addAllToDeserializer(deserializer);
            deserializer.deserialize(mState, default(DeserializerState));
        }

        /// <summary>
        /// Does nothing while hints are disabled or not yet loaded. Already-shown hints are skipped
        /// but still advance the index.
        /// </summary>
        public void tick()
        {
            if (mSaveState.Enabled)
            {
                if (mState.Hints != null)
                {
                    Hint hint = mState.Hints[mNextHintToCheck];

                    if (!this.isHintShown(hint.getId()))
                    {
                        if (hint.evaluate())
                        {
                            this.showHint(hint.getId());
                        }
                    }

                    // Move to the next hint for the next frame
                    mNextHintToCheck = (mNextHintToCheck + 1) % mState.Hints.Length;
                }
            }
        }

        public bool isHintShown(string id)
        {
            return mSaveState.ShownHints.Contains(id);
        }

        /// <summary>
        /// The id is recorded before the message is posted, so a later tick will not show the same
        /// hint again.
        /// </summary>
        public void showHint(string id)
        {
            mSaveState.ShownHints.Add(id);

            // Uses the hint id as a help topic id; the message shows that topic's title and
            // carries its id.
            HelpTopic topic = HelpManager.CurrentInstance.findTopic(id);
            TransientSingleton<MessageLog>.CurrentInstance.add(topic.getTitle(),
                GlobalResources.getIcon(Icon.Help), topic.getId(), MessageFlags.Hint);
        }

        #region SelfSerializable
        /// <summary>
        /// Saves the enabled flag and the list of shown ids. The definitions are loaded again from
        /// data by init.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }
        #endregion

        public void setEnabled(bool enabled)
        {
            mSaveState.Enabled = enabled;
        }
    }

    /// <summary>
    /// One hint definition: an id shared with a help topic, and the condition that triggers it.
    /// </summary>
    public class Hint : SelfSerializable
    {
        private class State
        {
            public string Id = null;
            public LogicalCondition Condition = null;
        }

        private State mState = new State();

        public Hint()
        {
        }

        /// <summary>
        /// Evaluate the condition of the hint.
        /// </summary>
        public bool evaluate()
        {
            if (mState.Condition != null)
            {
                return mState.Condition.evaluate(EventReason.Update);
            }

            // Default to false
            return false;
        }

        #region SelfSerializable

        /// <summary>
        /// Writes nothing, since hint definitions are read from data and not saved.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
        }

        /// <summary>
        /// Fills Id and Condition from the definition data.
        /// </summary>
        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
        #endregion

        public string getId()
        {
            return mState.Id;
        }
    }
}
