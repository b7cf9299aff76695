/*
 * Regrowth countdown for one tree, keeping the tree, an optional young replacement and a timer in
 * a SaveState that is serialized as a unit. update drains the timer and isPending reads it.
 * resetGrowthData restarts the timer from GameplayConstants.TreeRegrowthCooldown.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class TreeRegrowthData : SelfSerializable
    {
        private SaveState mState = new SaveState();

        public TreeRegrowthData()
        {
        }

        public TreeRegrowthData(TreeRef treeRef, float timeLeft)
        {
            mState.TreeTef = treeRef;
            mState.Timer = timeLeft;
        }

        public TreeRef getTree()
        {
            return mState.TreeTef;
        }

        public TreeRef getYoungTree()
        {
            return mState.YoungTreeRef;
        }

        public float getTimer()
        {
            return mState.Timer;
        }

        public bool isPending()
        {
            return mState.Timer > 0;
        }

        public void resetGrowthData()
        {
            mState.Timer = GameplayConstants.TreeRegrowthCooldown;
            // After a reset, getYoungTree returns null until setYoungTree is called again.
            mState.YoungTreeRef = null;
        }

        public bool update(float timeStep)
        {
            mState.Timer -= timeStep;
            // Keeps returning true once the timer has expired, because it keeps falling: a timer
            // of 10 with steps of 4 gives 6, then 2, then -2 and true.
            return mState.Timer <= 0.0f;
        }

        public void setYoungTree(TreeRef youngTreeRef)
        {
            mState.YoungTreeRef = youngTreeRef;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);            
        }

        private class SaveState
        {            
            public TreeRef TreeTef;
            public TreeRef YoungTreeRef;
            public float Timer;
        }
    }
}
