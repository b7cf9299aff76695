/*
 * Names what a task aims at: a terrain reference or a physical entity, never both. An entity that
 * wraps a terrain entity is stored only as that terrain reference.
 */
using MeldeMex;

namespace DawnOfMan
{
public class TaskTarget
{
    private PhysicalEntity mEntity;
    private TerrainRef mTerrainRef;

    public TaskTarget(PhysicalEntity entity)
    {
        mTerrainRef = entity.getWrappedTerrainEntity();
        if (mTerrainRef == null) {
            mEntity = entity;
            // Temporary entities are refused with a GameException.
            if (entity.isTemporary()) {
                throw new GameException("Temporary entities can't be task targets");
            }
        }
    }

    public TaskTarget(TerrainRef terrainRef)
    {
        mTerrainRef = terrainRef;
    }

    public PhysicalEntity getEntity()
    {
        return mEntity;
    }

    public TerrainRef getTerrainRef()
    {
        return mTerrainRef;
    }
}
}
