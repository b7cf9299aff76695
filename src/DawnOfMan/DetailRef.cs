/*
 * Refers to one placed terrain detail by its layer, world position, chunk and cell. All four live
 * in a nested save state that serialize and deserialize pass as a whole. Two references count as
 * equivalent when chunk and cell match. The display name is looked up lazily, through the current
 * TerrainManager, from the layer's produced resources.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
public class DetailRef : TerrainRef, SelfSerializable
{
    /// <summary>
    /// This is not part of the save state; getName rebuilds it after loading.
    /// </summary>
    private string mName;
    private SaveState mSaveState = new SaveState();

    public DetailRef() {}

    public DetailRef(int layerIndex, Vector3 position, Vector2i chunkIndex, Vector2i cellIndex)
    {
        // Rejects positions within 10 units of the world origin, meaning a squared length under
        // 100. For example, (3, 0, 4) gives 25 and throws, while (6, 0, 8) gives exactly 100 and
        // passes.
        if (position.sqrMagnitude < 100.0f) {
            throw new Exception("Invalid detail position: " + position);
        }
        mSaveState.LayerIndex = layerIndex;
        mSaveState.Position = position;
        mSaveState.ChunkIndex = chunkIndex;
        mSaveState.CellIndex = cellIndex;
    }

    public override bool isEquivalent(TerrainRef terrainEntity)
    {
        // A null or non-detail argument makes the as-cast yield null, so the result is false.
        // Layer and position are never compared.
        DetailRef detailRef = terrainEntity as DetailRef;
        if (detailRef != null) {
            return detailRef.getChunkIndex() == mSaveState.ChunkIndex && detailRef.getCellIndex() == mSaveState.CellIndex;
        }
        return false;
    }

    public int getLayerIndex()
    {
        return mSaveState.LayerIndex;
    }

    public override Vector3 getPosition()
    {
        return mSaveState.Position;
    }

    public Vector2i getChunkIndex()
    {
        return mSaveState.ChunkIndex;
    }

    public Vector2i getCellIndex()
    {
        return mSaveState.CellIndex;
    }

    public override void serialize(Serializer serializer, SerializerState serializerState)
    {
        serializer.serialize(mSaveState, serializerState);
    }

    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mSaveState, deserializerState);
    }

    public override string getName()
    {
        // The name is cached after the first successful lookup. When the resources string is null
        // or has no colon, the name stays null and the lookup repeats on every call.
        if (mName == null) {
            string producedResources = TransientSingleton<TerrainManager>.CurrentInstance.getDetailPrototype(mSaveState.LayerIndex).ProducedResources;
            if (producedResources != null && producedResources.Contains(":")) {
                // Only the part before the first colon forms the key, so "a:b" looks up
                // "resource_a".
                mName = StringList.get("resource_" + producedResources.Split(':')[0]);
            }
        }
        return mName;
    }

    public override bool isDestroyed()
    {
        return false;
    }

    private class SaveState
    {
        public int LayerIndex;
        public Vector3 Position;
        public Vector2i ChunkIndex;
        public Vector2i CellIndex;
    }
}
}
