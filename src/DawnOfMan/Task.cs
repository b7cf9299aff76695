namespace DawnOfMan
{
	using MeldeMex;
	using UnityEngine;

	/// <summary>
	/// A unit of work that TaskManager hands to residents. The task keeps its performers, a marker
	/// object over its target, and a save state that subclasses extend through DerivedState.
	/// </summary>
	[IgnoreSaveState]
	public abstract class Task : SelfSerializable
	{
		protected TaskSaveState mTaskSaveState = new TaskSaveState();
		protected GameObject mObject = null;
		private Material mMarkerMaterial = null;
		private bool mInited = false;

		public void initState(int id, Vector3 position)
		{
			mTaskSaveState.Id = id;
			mTaskSaveState.Position = position;
		}

		/// <summary>
		/// Builds the marker sign at the task position. Runs after initState or deserialize; subclasses
		/// move the marker afterwards.
		/// </summary>
		public virtual void init()
		{
			mObject = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.WarningSign), mTaskSaveState.Position, Quaternion.identity, TaskManager.CurrentInstance.getGameObject().transform);
			mObject.name = "Marker " + GetType().Name + " " + mTaskSaveState.Id;
			Util.setLayerRecursive(mObject, GameConstants.BillboardMarkersLayerIndex);

			// Renderer.material is a per-instance copy, so it is destroyed with the marker.
			mMarkerMaterial = mObject.GetComponentInChildren<Renderer>().material;
			mMarkerMaterial.mainTexture = getMarker();
			mInited = true;
		}

		/// <summary>
		/// A false result makes TaskManager destroy the task. The base ends it once its terrain
		/// target is gone.
		/// </summary>
		public virtual bool update(float realTime, float gameTime)
		{
			TerrainRef terrainRef = getTargetTerrainRef();
			return terrainRef == null || !terrainRef.isDestroyed();
		}

		/// <summary>
		/// Finishes the task when it is done. isDone may read the first performer, so it is only
		/// asked while there is one.
		/// </summary>
		public bool tick()
		{
			if (getPerformerCount() > 0 && isDone())
			{
				onDone();
				return false;
			}
			return true;
		}

		public virtual void destroy()
		{
			GameObject.Destroy(mObject);
			GameObject.Destroy(mMarkerMaterial);
			mObject = null;
			mMarkerMaterial = null;
			mTaskSaveState.Destroyed = true;
		}

		public abstract Texture2D getIcon();
		public abstract Texture2D getMarker();
		public abstract bool isDone();
		public abstract TaskPriorityGroup getPriorityGroup();
		public abstract bool isTargetting(TaskTarget taskTarget);

		/// <summary>
		/// Tasks that only deliver materials never start work, so they idle.
		/// </summary>
		public virtual BeingState createState()
		{
			return BeingStateIdle.create();
		}

		public virtual void onDone() {}
		public virtual void onCancel() {}

		public virtual PhysicalEntity getTargetEntity() { return null; }
		public virtual TerrainRef getTargetTerrainRef() { return null; }

		/// <summary>
		/// Entity tasks describe themselves by their target entity.
		/// </summary>
		public virtual Texture2D getTargetIcon()
		{
			PhysicalEntity entity = getTargetEntity();
			return entity != null ? entity.getIcon() : null;
		}

		public virtual string getTargetDescription()
		{
			PhysicalEntity entity = getTargetEntity();
			return entity != null ? entity.getName() : "";
		}

		/// <summary>
		/// How close a performer works: the target entity's own distance, or 1 unit from a terrain
		/// target or the task position.
		/// </summary>
		public virtual float getTargetDistance(Human human)
		{
			PhysicalEntity entity = getTargetEntity();
			return entity != null ? entity.getTargetDistance() : 1.0f;
		}

		public virtual float getDeliverResourceTargetDistance()
		{
			return getTargetEntity().getTargetDistance();
		}

		// 0 means performers never sprint towards the target.
		public virtual float getActionDistance() { return 0.0f; }
		public virtual MoveFlags getMoveFlags() { return MoveFlags.None; }

		// Count means no tool is needed.
		public virtual ResourceAttribute getAttribute() { return ResourceAttribute.Count; }
		public virtual ResourceAttribute getSecondaryAttribute() { return ResourceAttribute.Count; }

		public virtual RequiredEmptySlots getRequiredEmptySlots() { return RequiredEmptySlots.None; }
		public virtual EntityAmounts getRequiredMaterials() { return null; }
		public virtual EntityAmounts getOptionalMaterials() { return null; }
		// Only read for tasks with required materials.
		public virtual MaterialPurpose getMaterialPurpose() { return MaterialPurpose.Construction; }
		public virtual ResourceType getPriorityResource() { return null; }
		public virtual int getPredictedProducedResources(ResourceType resourceType) { return 0; }
		public virtual TaskIndicator getTaskIndicator() { return TaskIndicator.None; }

		public virtual int getMaxPerformers() { return 1; }
		public virtual int getMaxDirectPerformers() { return getMaxPerformers(); }
		public virtual bool isJoinable() { return false; }
		public virtual bool requiresMeetup() { return false; }
		public virtual bool isChildDoable() { return false; }
		public virtual bool canDoHungry() { return true; }
		public virtual bool canFinalizeWithTransport() { return false; }

		/// <summary>
		/// The work itself starts only once every required material has been delivered.
		/// </summary>
		public virtual bool canFinalize(Human human)
		{
			EntityAmounts requiredMaterials = getRequiredMaterials();
			return requiredMaterials == null || !requiredMaterials.anyEntities();
		}

		/// <summary>
		/// Automatic assignment stops once the task has its maximum performers.
		/// </summary>
		public virtual bool canBeAssigned()
		{
			return getPerformerCount() < getMaxPerformers();
		}

		/// <summary>
		/// Whether the human may take the task. Tool availability is cached per attribute in
		/// availableTools and material availability in availableMaterials, so repeated checks in one
		/// assignment pass query EntityManager once. A direct order ignores the performer limit (the
		/// caller checks it), hunger and carried resources.
		/// </summary>
		public bool canAssign(Human human, EntityAmounts requiredMaterials, TaskAvailability[] availableTools, ref TaskAvailability availableMaterials, bool direct)
		{
			if (!direct)
			{
				if (getPerformerCount() >= getMaxPerformers())
					return false;
				if (!canDoHungry() && human.hasToEat())
					return false;

				RequiredEmptySlots requiredEmptySlots = getRequiredEmptySlots();
				if (requiredEmptySlots == RequiredEmptySlots.All && human.isCarrying(SlotType.Resource))
					return false;
				if (requiredEmptySlots == RequiredEmptySlots.Any && !human.anyEmptySlots(SlotType.Resource))
					return false;
			}

			// Young humans can't use tools and only do child doable tasks.
			if (human.getAge() == Age.Young && !isChildDoable())
				return false;

			ResourceAttribute attribute = getAttribute();
			if (attribute != ResourceAttribute.Count && !human.hasTool(attribute))
			{
				int index = (int)attribute;
				if (availableTools[index] == TaskAvailability.Unknown)
					availableTools[index] = EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(attribute) ? TaskAvailability.Available : TaskAvailability.Unavailable;
				if (availableTools[index] != TaskAvailability.Available)
					return false;
			}

			if (requiredMaterials != null && requiredMaterials.anyEntities())
			{
				if (availableMaterials == TaskAvailability.Unknown)
					availableMaterials = EntityManager.CurrentInstance.anyResourcesAvailable(requiredMaterials) ? TaskAvailability.Available : TaskAvailability.Unavailable;
				if (availableMaterials != TaskAvailability.Available)
					return false;
			}

			return true;
		}

		#region Performers
		public void addPerformer(Human human)
		{
			mTaskSaveState.Performers.add(human);
		}

		public void removePerformer(Human human)
		{
			EntityList<Human> performers = mTaskSaveState.Performers;
			for (int i = 0; i < performers.Count; ++i)
			{
				if (performers[i] == human)
				{
					performers.removeAt(i);
					return;
				}
			}
		}

		public int getPerformerCount()
		{
			return mTaskSaveState.Performers.Count;
		}

		public Human getPerformer(int i)
		{
			return mTaskSaveState.Performers[i];
		}

		public Human getPerformer()
		{
			return getFirstPerformer();
		}

		public Human getFirstPerformer()
		{
			return mTaskSaveState.Performers.Count > 0 ? mTaskSaveState.Performers[0] : null;
		}

		public EntityList<Human> getPerformers()
		{
			return mTaskSaveState.Performers;
		}

		public bool isPerformer(Human human)
		{
			return mTaskSaveState.Performers.contains(human);
		}

		/// <summary>
		/// The performer after the given one, or null for the last one, so following it never
		/// loops.
		/// </summary>
		public Human getNextPerformer(Human human)
		{
			EntityList<Human> performers = mTaskSaveState.Performers;
			for (int i = 0; i < performers.Count - 1; ++i)
			{
				if (performers[i] == human)
					return performers[i + 1];
			}
			return null;
		}
		#endregion

		public int getId() { return mTaskSaveState.Id; }
		public int getWorkAreaId() { return mTaskSaveState.WorkAreaId; }
		public void setWorkAreaId(int workAreaId) { mTaskSaveState.WorkAreaId = workAreaId; }
		public bool isDirect() { return mTaskSaveState.Direct; }
		public void setDirect(bool direct) { mTaskSaveState.Direct = direct; }
		public bool isHighPriority() { return mTaskSaveState.HighPriority; }
		public void setHighPriority(bool highPriority) { mTaskSaveState.HighPriority = highPriority; }
		public bool isDestroyed() { return mTaskSaveState.Destroyed; }
		public bool isInited() { return mInited; }
		public Vector3 getPosition() { return mTaskSaveState.Position; }

		/// <summary>
		/// Lower values are assigned first. A high-priority task ranks with the HighPriority group.
		/// </summary>
		public float getPriority()
		{
			return (float)(mTaskSaveState.HighPriority ? TaskPriorityGroup.HighPriority : getPriorityGroup());
		}

		/// <summary>
		/// The localised name, from a key like "task_cut_down".
		/// </summary>
		public string getName()
		{
			return StringList.get(Util.camelCaseToLowerCase(GetType().Name));
		}

		/// <summary>
		/// Children fetch materials only within MaxChildCarryDistance; anyone else has no limit.
		/// </summary>
		public static float getMaxResourceFetchDistance(Human human)
		{
			return human.getAge() == Age.Young ? GameplayConstants.MaxChildCarryDistance : float.MaxValue;
		}

		public virtual void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mTaskSaveState, serializerState);
		}

		public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mTaskSaveState, deserializerState);
		}

		/// <summary>
		/// Subclasses attach their own state through DerivedState.
		/// </summary>
		protected class TaskSaveState
		{
			public int Id = 0;
			public Vector3 Position = new Vector3();
			public int WorkAreaId = -1;
			public bool Direct = false;
			public bool HighPriority = false;
			public bool Destroyed = false;
			public EntityList<Human> Performers = new EntityList<Human>();
			public object DerivedState = null;
		};
	}
}
