/*
 * A base for tasks whose target is a terrain reference rather than an entity. It keeps that
 * reference in a nested state hung off the task save state. initState(id, terrainRef) must run
 * before isTargetting or the getters, because they read the stored reference.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public abstract class TaskTerrain : Task
{
    protected TerrainSaveState mTerrainSaveState = new TerrainSaveState();

    public TaskTerrain()
    {
        mTaskSaveState.DerivedState = mTerrainSaveState;
    }

    public virtual void initState(int id, TerrainRef terrainRef)
    {
        // Takes the reference's position as the task position before storing the reference.
        initState(id, terrainRef.getPosition());
        mTerrainSaveState.TerrainRef = terrainRef;
    }

    public override bool isTargetting(TaskTarget taskTarget)
    {
        // The stored reference decides the match; for detail references, that means the same chunk
        // and cell.
        return mTerrainSaveState.TerrainRef.isEquivalent(taskTarget.getTerrainRef());
    }

    public TerrainRef getTerrainRef()
    {
        return mTerrainSaveState.TerrainRef;
    }

    public override TerrainRef getTargetTerrainRef()
    {
        return mTerrainSaveState.TerrainRef;
    }

    protected class TerrainSaveState
    {
        public TerrainRef TerrainRef;
        public object DerivedDtate;
        public TerrainSaveState() {}
    }
}
}
