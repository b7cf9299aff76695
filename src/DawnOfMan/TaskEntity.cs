/*
 * Base class for tasks aimed at a physical entity. It keeps an entity reference and the entity's
 * starting position in its own save state, and stops updating once the referenced entity is gone.
 * Subclasses can add their own state through DerivedState.
 */
namespace DawnOfMan
{
	public abstract class TaskEntity : Task
	{
		protected EntitySaveState mEntitySaveState = new EntitySaveState();
		public TaskEntity() => mTaskSaveState.DerivedState = mEntitySaveState;

		public override bool update(float realTime, float gameTime)
		{
			// A null entity value ends the update with false before the base update runs.
			if (mEntitySaveState.Entity.Value == null)
				return false;

			return base.update(realTime, gameTime);
		}

		public override void init()
		{
			base.init();

			Structure structure = mEntitySaveState.Entity.Value as Structure;
			if (structure != null && structure.isBuilt())
			{
				// Set the marker on the structure for builds etc
				mObject.transform.position = structure.getSignPosition();
			}
		}

		public virtual void initState(int id, PhysicalEntity entity)
		{
			mEntitySaveState.Entity = new EntityRef<PhysicalEntity>(entity);
			// The entity's position at assignment is kept fixed in the save state and is also
			// passed to the base initState as the task position.
			mEntitySaveState.InitialEntityPosition = entity.getPosition();
			initState(id, entity.getPosition());
		}

		public override bool isTargetting(TaskTarget taskTarget)
		{
			return taskTarget.getEntity() == mEntitySaveState.Entity.Value;
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mEntitySaveState.Entity.Value;
		}

		protected class EntitySaveState
		{
			public EntityRef<PhysicalEntity> Entity;
			public UnityEngine.Vector3 InitialEntityPosition = new UnityEngine.Vector3();
			public object DerivedState = null;
		};
	}
}
