/*
 * Records a harvested tree together with the tree swapped in for it, if there is one. Both are
 * persisted through one nested save state.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class HarvestedTreeData : SelfSerializable
{
    private SaveState mState = new SaveState();

    public HarvestedTreeData() {}

    public HarvestedTreeData(TreeRef originalTree, TreeRef swapperTree)
    {
        mState.OriginalTree = originalTree;
        mState.SwapperTree = swapperTree;
    }

    /// <summary>
    /// This leaves the swapper tree null, so getSwapperTree returns null for trees built this way.
    /// </summary>
    public HarvestedTreeData(TreeRef originalTree)
    {
        mState.OriginalTree = originalTree;
    }

    public TreeRef getOriginalTree()
    {
        return mState.OriginalTree;
    }

    public TreeRef getSwapperTree()
    {
        return mState.SwapperTree;
    }

    /// <summary>
    /// Passes the nested state object rather than this instance, so its two tree fields are all
    /// that gets saved.
    /// </summary>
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
        public TreeRef OriginalTree;
        public TreeRef SwapperTree;
    }
}
}
