using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityEngine.Profiling;

namespace DawnOfMan
{
    public class TaskManager : TransientSingleton<TaskManager>, SelfSerializable
    {
        public const string TasksObjectName = "Tasks";
        public const string WorkAreasObjectName = "WorkAreas";

        private class SaveState
        {
            public List<Task> Tasks;
            public List<WorkArea> WorkAreas;
            public int NextId = 1;
            public int NextWorkAreaId = 1;
        };

        private SaveState mSaveState = new SaveState();

        private List<Task> mTasksPendingDestruction;
        private List<WorkArea> mWorkAreasPendingDestruction;

        WorkAreaType[] mWorkAreaTypes;

        private PerformanceTimer mUpdateTimer = new PerformanceTimer("TaskManager update()", 0);
        private PerformanceTimer mTickTimer = new PerformanceTimer("TaskManager tick()", 1);
        private PerformanceTimer mAssignTimer = new PerformanceTimer("TaskManager assign()", 1);
        private PerformanceTimer mAssignTaskTimer = new PerformanceTimer("TaskManager assignTask()", 1);

        private Vector3 mCameraDirection;

        private GameObject mTasksObject;
        private GameObject mWorkAreasObject;

        public TaskManager()
        {
            mSaveState.Tasks = new List<Task>();
            mSaveState.WorkAreas = new List<WorkArea>();

            mTasksPendingDestruction = new List<Task>();
            mWorkAreasPendingDestruction = new List<WorkArea>();
        }

        public void init()
        {
            mWorkAreaTypes = new WorkAreaType[] {
                new WorkAreaTypeGatherDetail("gather_sticks", "sticks"),
                new WorkAreaTypeObtain("obtain_flint", "flint"),
                new WorkAreaTypeHunt("hunt"),
                new WorkAreaTypeBank("fish", "raw_fish"),
                new WorkAreaTypeCollect("collect_and_harvest",
                    new string[] { "berries", "fruit", "nuts", "pulses", "grain"}
                ),
                new WorkAreaTypeObtain("obtain_stone", "stone"),
                new WorkAreaTypeCutDown("cut_down"),
                new WorkAreaTypeBank("extract_water", "water", "pottery"),
                new WorkAreaTypeCollect("collect_tannin", "tannin", "tanning"),
                new WorkAreaTypeBank("extract_mud", "mud", "thatching"),
                new WorkAreaTypeObtain("mine_ore",
                    new string[] { "copper_ore", "tin_ore", "iron_ore" },
                    "copper_smelting"
                ),

            };

            mTasksObject = new GameObject();
            mTasksObject.name = TasksObjectName;

            mWorkAreasObject = new GameObject();
            mWorkAreasObject.name = WorkAreasObjectName;

            for (int i = 0; i < mSaveState.Tasks.Count; ++i) {
                mSaveState.Tasks[i].init();
            }

            for (int i = 0; i < mSaveState.WorkAreas.Count; ++i) {
                mSaveState.WorkAreas[i].init();
            }
        }

        public override void destroy() {

            base.destroy();

            for (int i = 0; i < mSaveState.Tasks.Count; ++i) {
                mSaveState.Tasks[i].destroy();
            }

            mSaveState.Tasks.Clear();

            GameObject.Destroy(mTasksObject);

            for (int i = 0; i < mSaveState.WorkAreas.Count; ++i) {
                mSaveState.WorkAreas[i].destroy();
            }

            mSaveState.WorkAreas.Clear();

            GameObject.Destroy(mWorkAreasObject);

            if (mWorkAreaTypes != null) {
                for (int i = 0; i < mWorkAreaTypes.Length; ++i) {
                    mWorkAreaTypes[i].destroy();
                }
            }
            mWorkAreaTypes = null;
        }

        public void fixedUpdate(float realTime, float gameTime, int frameIndex) {
            mUpdateTimer.startSample();

            if (gameTime > 0) {

                int workAreaCount = mSaveState.Tasks.Count;
                for (int i = 0; i < workAreaCount; ++i) {
                    var task = mSaveState.Tasks[i];
                    if (!task.update(realTime, gameTime)) {
                        destroyTask(task);
                    }
                }

                for (int i = 0; i < workAreaCount; ++i) {

                    if ((i & 63) == frameIndex) {
                        var task = mSaveState.Tasks[i];
                        if (!task.tick()) {
                            destroyTask(task);
                        }
                    }
                }

            } // game time is not 0

            for (int i = 0; i < mTasksPendingDestruction.Count; ++i) {
                var task = mTasksPendingDestruction[i];
                mSaveState.Tasks.Remove(task);
                task.destroy();
            }

            mTasksPendingDestruction.Clear();

            if (gameTime > 0) {
                mAssignTimer.startSample();
                if (mSaveState.Tasks.Count > 0) {
                    assignTasks();
                }
                mAssignTimer.stopSample();
            }

            for (int i = 0; i < mWorkAreasPendingDestruction.Count; ++i) {
                var workArea = mWorkAreasPendingDestruction[i];
                mSaveState.WorkAreas.Remove(workArea);
                workArea.destroy();
            }

            mWorkAreasPendingDestruction.Clear();

            mUpdateTimer.stopSample();
        }

        public void update() {
            // update the LOD on work areas if the camera direction changes.
            // This is based on the direction because we want to eliminate 
            // priorities that are just about distance, when they are all
            // shown der same scale.
            var cameraDirection = GameCamera.CurrentInstance.getDirection();
            if (mCameraDirection != cameraDirection) {

                for (int i = 0; i < mSaveState.WorkAreas.Count; ++i) {
                    mSaveState.WorkAreas[i].faceCamera();
                }
                mCameraDirection = cameraDirection;
            }
        }

        public void tick(float timeStep) {

            mTickTimer.startSample();

            int workAreaCount = mSaveState.WorkAreas.Count;
            for (int i = 0; i < workAreaCount; ++i) {

#if ENABLE_PROFILER
                Profiler.BeginSample(mSaveState.WorkAreas[i].getWorkAreaType().GetType().Name);
#endif

                spawnTasks(mSaveState.WorkAreas[i]);

#if ENABLE_PROFILER
                Profiler.EndSample();
#endif

            }

            mTickTimer.stopSample();
            
        }

        private void assignTasks() {

            if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert) {

                TaskAvailability[] availableTools = new TaskAvailability[9];

                List<Human> tempResidents = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans();
                int residentCount = tempResidents.Count;
                List<Human> residents = new List<Human>(residentCount);
                for (int i = 0; i < residentCount; ++i) {
                    Resident resident = (Resident)tempResidents[i];
                    if (resident.canBeAssignedTask()) {
                        residents.Add(resident);
                    }
                }

                int taskCount = mSaveState.Tasks.Count;
                for (int i = 0; i < taskCount; ++i) {

                    mAssignTaskTimer.startSample();
                    assignTask(mSaveState.Tasks[i], availableTools, residents);
                    mAssignTaskTimer.stopSample();
                }

            }
        }

        private void assignTask(Task task, TaskAvailability[] availableTools, List<Human> candidates) {
            if (task.canBeAssigned()) {
                EntityManager.CurrentInstance.assignTask(task, availableTools, candidates);
            }
        }

        private void spawnTasks(WorkArea workArea, Task excludeTask = null) {

            WorkAreaType workAreaType = workArea.getWorkAreaType();
            int existing = countTasks(workArea, excludeTask);
            
            if (existing < workArea.getMaxTasks()) { 

                int resourceTypeCount = workAreaType.getTargetResourceTypeCount();
                for (int i = 0; i < resourceTypeCount; ++i) {
                    ResourceType resourceType = workAreaType.getTargetResourceType(i);
                    int resourceLimit = LimitsManager.CurrentInstance.getAmountToLimit(resourceType);
                    resourceLimit -= countTaskResources(workArea, excludeTask, resourceType);
                    if (resourceLimit > 0) {
                        bool markForDestruction;
                        Task task = workAreaType.createTask(workArea.getPosition(), workArea.getRadius(), out markForDestruction);
                        if (task != null) {
                            task.setWorkAreaId(workArea.getId());
                        }
                        else if (markForDestruction) {
                            MessageLog.CurrentInstance.add(StringList.get("message_work_area_exhausted") + ": " + workAreaType.getName(),
                                workAreaType.getIcon(), null, workArea.getPosition(), MessageFlags.None);
                            destroyWorkArea(workArea);
                        }
                        break;
                    }
                }
            }
        }

        public void addTask(Task task) {
            mSaveState.Tasks.Add(task);
            mSaveState.Tasks.Sort(priorityComparer);
        }

        private int priorityComparer(Task a, Task b) {
            return Mathf.RoundToInt(a.getPriority() * 1000.0f) - Mathf.RoundToInt(b.getPriority() * 1000.0f);
        }

        public int getTaskCount() {
            return mSaveState.Tasks.Count;
        }

        public Task getTask(int i) {
            return mSaveState.Tasks[i];
        }

        public void destroyTask(Task task) {

            if (task == null) {
                throw new GameException("Can not destroy null task");
            }
            if (task.isDestroyed()) {
                throw new GameException("Can not destroy destroyed task");
            }

            EntityList<Human> performers = task.getPerformers();
            while (performers.Count > 0) {
                var entity = performers[0];
                entity.clearTask();
                if (entity.isFinalizingTask()) {
                    if (entity.isSwimming()) {
                        var node = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(entity.getPosition());
                        if (node != null) {
                            entity.goTo(node.getPosition(), 1.0f, null);
                        }
                    }
                    else {
                        entity.setIdle(AnimationType.Count);
                    }
                }
            }

            refreshWorkAreaTasks(task);

            mTasksPendingDestruction.Add(task);
        }

        public bool isPendingDestruction(Task task) {
            return mTasksPendingDestruction.Contains(task);
        }

        public void destroyWorkArea(WorkArea workArea) {
            mWorkAreasPendingDestruction.Add(workArea);
        }

        public void setWorkAreaPerimetersVisible(bool visible) {
            int workAreaCount = mSaveState.WorkAreas.Count;
            for (int i = 0; i < workAreaCount; ++i) {
                mSaveState.WorkAreas[i].setPerimeterVisible(visible);
            }
        }

        public bool anyTasksTargeting(PhysicalEntity entity) {
            return anyTasksTargeting(new TaskTarget(entity));
        }

        public bool anyTasksTargeting(TaskTarget taskTarget) {
            return getTaskTargetting(taskTarget) != null;
        }

        public Task getTaskTargetting(TaskTarget taskTarget) {
            
            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {

                var task = mSaveState.Tasks[i];
                if (task.isTargetting(taskTarget)) {
                    if (!mTasksPendingDestruction.Contains(task)) {
                        return task;
                    }
                }
            }
            return null;

        }

        public bool anyTasksTargeting<T>(PhysicalEntity physicalEntity) where T : Task {
            return anyTasksTargeting<T>(new TaskTarget(physicalEntity));
        }

        public bool anyTasksTargeting<T>(TaskTarget taskTarget) where T : Task {

            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {

                var task = mSaveState.Tasks[i];
                if (task is T) {
                    if (task.isTargetting(taskTarget)) {
                        if (!mTasksPendingDestruction.Contains(task)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void cancelTasks<T>(TaskTarget taskTarget) where T : Task {

            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {

                var task = mSaveState.Tasks[i] as T;
                if (task != null) {
                    if (task.isTargetting(taskTarget)) {
                        if (!mTasksPendingDestruction.Contains(task)) {
                            cancelTask(task);
                        }
                    }
                }
            }

        }

        public void cancelTasks(TaskTarget taskTarget) {

            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {

                var task = mSaveState.Tasks[i];
                if (task != null) {
                    if (task.isTargetting(taskTarget)) {
                        if (!mTasksPendingDestruction.Contains(task)) {
                            cancelTask(task);
                        }
                    }
                }
            }
        }

        public void cancelTasks(Selection selection) {

            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {

                for (int j = 0; j < selection.getCount(); ++j) {
                    var entity = selection.getEntity(j);
                    if (mSaveState.Tasks[i].isTargetting(new TaskTarget(entity))) {
                        if (!mTasksPendingDestruction.Contains(mSaveState.Tasks[i])) {
                            cancelTask(mSaveState.Tasks[i]);
                        }
                    }
                }
            }
        }

        public Task findNearestUnassignedTask<T>(Vector3 position) where T : Task {

            Task bestTask = null;
            float bestDistance = float.MaxValue;

            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {

                var task = mSaveState.Tasks[i];

                if (task is T) {

                    if (task.getPerformerCount() == 0) {

                        if (!mTasksPendingDestruction.Contains(task)) {

                            float distance = (task.getPosition() - position).sqrMagnitude;
                            if (distance < bestDistance) {
                                bestDistance = distance;
                                bestTask = task;

                            }

                        }

                    }

                }
            }

            return bestTask;
        }

        public void setPriority(Selection selection, bool highPriority) {
            for (int i = 0; i < selection.getCount(); ++i) {
                PhysicalEntity physicalEntity = selection.getEntity(i);
                if (physicalEntity.shouldHavePriorityContextAction()) {
                    physicalEntity.setHighPriority(highPriority);
                    physicalEntity.refreshWarning();
                    Structure structure = physicalEntity as Structure;
                    if (structure != null) {
                        if (!structure.isBuilt()) {
                            if (!TaskManager.CurrentInstance.anyTasksTargeting<TaskBuild>(structure)) {
                                TaskManager.CurrentInstance.createEntityTask<TaskBuild>(structure);
                            }
                        }
                    }
                    setTaskPriotity(physicalEntity, highPriority);
                }
            }
        }

        private void setTaskPriotity(PhysicalEntity entity, bool highPriority) {
            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {
                if (!mTasksPendingDestruction.Contains(mSaveState.Tasks[i])) {
                    if (mSaveState.Tasks[i].isTargetting(new TaskTarget(entity))) {
                        mSaveState.Tasks[i].setHighPriority(highPriority);
                    }
                }
            }
        }

        public void cancelTask(Task task) {
            if (!task.isDestroyed()) { 
                task.onCancel();
                destroyTask(task);
            }
        }

        public Task createTask(PhysicalEntity entity, ContextActionType contextAction) {
            switch (contextAction) {
                case ContextActionType.CutDown:
                    TreeRef treeRef = entity.getWrappedTerrainEntity() as TreeRef;
                    if (treeRef == null) {
                        throw new GameException("No tree while trying to generate cut down task for entity: " + entity);
                    }
                    return createTerrainTask<TaskCutDown>(treeRef);

                case ContextActionType.Harvest:
                    return createTerrainTask<TaskHarvest>(entity.getWrappedTerrainEntity());

                case ContextActionType.Collect:
                    return createTerrainTask<TaskCollect>(entity.getWrappedTerrainEntity());

                case ContextActionType.GatherDetail:
                    return createTerrainTask<TaskGatherDetail>(entity.getWrappedTerrainEntity());

                case ContextActionType.GatherProp:
                    return createTerrainTask<TaskGatherProp>(entity.getWrappedTerrainEntity());

                case ContextActionType.Repair:
                    return createEntityTask<TaskRepair>(entity);

                case ContextActionType.Hunt:
                    var taskHunt = createEntityTask<TaskHunt>(entity);
                    taskHunt.setMaxPerformers(((Animal)entity).getMaxHunters());
                    return taskHunt;

                case ContextActionType.Capture:
                    return createEntityTask<TaskCapture>(entity);

                case ContextActionType.Butcher:
                    return createEntityTask<TaskButcher>(entity);

                case ContextActionType.Slaughter:
                    return createEntityTask<TaskSlaughter>(entity);

                case ContextActionType.Recycle:
                    return createEntityTask<TaskRecycle>(entity);

                case ContextActionType.Upgrade:
                    return createEntityTask<TaskUpgrade>(entity);

                case ContextActionType.Fish:
                    return createTerrainTask<TaskFish>(entity.getWrappedTerrainEntity());

                case ContextActionType.ExtractMud:
                    return createTerrainTask<TaskExtractMud>(entity.getWrappedTerrainEntity());

                case ContextActionType.ExtractWater:
                    return createTaskExtractWater(entity as Structure, entity.getWrappedTerrainEntity() as BankRef);

                case ContextActionType.Refuel:
                    return createEntityTask<TaskFuel>(entity);

                case ContextActionType.Plant:
                    return createEntityTask<TaskPlant>(entity);

                case ContextActionType.Shear:
                    return createEntityTask<TaskShear>(entity);

                case ContextActionType.Milk:
                    return createEntityTask<TaskMilk>(entity);

                case ContextActionType.KeepAnimals:
                    return createEntityTask<TaskKeepAnimals>(entity);

                case ContextActionType.Mine:
                    if (entity is MinableEntity) {
                        return createTerrainTask<TaskMine>(entity.getWrappedTerrainEntity());
                    }
                    else {
                        return createEntityTask<TaskMineUnderground>(entity);
                    }


            }

            throw new System.Exception("Could not create task for context action: " + contextAction.ToString());
        }

        public WorkArea createWorkArea(Vector3 position, float radius, int workAreaTypeIndex) {
            WorkArea workArea = new WorkArea(position, radius, workAreaTypeIndex, mSaveState.NextWorkAreaId++);
            workArea.init();
            mSaveState.WorkAreas.Add(workArea);
            return workArea;
        }
 
        public T createTerrainTask<T>(TerrainRef terrainRef) where T : TaskTerrain, new() {
            T task = new T();
            task.initState(mSaveState.NextId++, terrainRef);
            task.init();
            addTask(task);
            return task;
        }

        public T createEntityTask<T>(PhysicalEntity entity) where T : TaskEntity, new() {

            if (entity == null) {
                throw new Exception("Trying to create entity task for null entity");
            }

            T task = new T();
            task.initState(mSaveState.NextId++, entity);
            task.init();
            addTask(task);
            return task;
        }

        public TaskCraft createTaskCraft(Structure structure, CraftRecipe craftRecipe, EntityAmounts optionalMaterials) {
            TaskCraft task = new TaskCraft();
            task.initState(mSaveState.NextId++, structure, craftRecipe, optionalMaterials);
            task.init();
            addTask(task);
            return task;
        }

        public TaskExtractWater createTaskExtractWater(Structure structure, BankRef bank) {
            TaskExtractWater task = new TaskExtractWater();
            if (structure != null) {
                task.initState(mSaveState.NextId++, structure);
            }
            else {
                task.initState(mSaveState.NextId++, bank);
            }
            task.init();
            addTask(task);
            return task;
        }

        public GameObject getGameObject() {
            return mTasksObject;
        }

        public GameObject getWorkAreasGameObject() {
            return mWorkAreasObject;
        }

        public void serialize(Serializer serializer, SerializerState serializerState) {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public Task findById(int id) {
            int count = mSaveState.Tasks.Count;
            for (int i = 0; i < count; ++i) {
                if (mSaveState.Tasks[i].getId() == id) {
                    return mSaveState.Tasks[i];
                }
            }
            return null;
        }

        public WorkArea workAreaCast(Ray ray) {
            int count = mSaveState.WorkAreas.Count;
            for (int i = 0; i < count; ++i) {
                if (mSaveState.WorkAreas[i].getBounds().IntersectRay(ray)) {
                    return mSaveState.WorkAreas[i];
                }
            }
            return null;
        }

        public List<WorkAreaEntity> workAreaCast(Rect screenRect, int max) {

            int count = mSaveState.WorkAreas.Count;
            List<WorkAreaEntity> list = new List<WorkAreaEntity>();

            for (int i = 0; i < count; ++i) {
                var workArea = mSaveState.WorkAreas[i];
                var pos = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(workArea.getPosition());
                if (screenRect.Contains(new Vector2(pos.x, pos.y))) {
                    var entity = new WorkAreaEntity(workArea);
                    entity.init();
                    list.Add(entity);
                }

                if (list.Count >= max) {
                    break;
                }
            }

            return list;
        }

        public WorkArea findNearestWorkArea(Vector3 position, string id) {
            int count = mSaveState.WorkAreas.Count;
            float bestDistance = float.MaxValue;
            WorkArea result = null;
            for (int i = 0; i < count; ++i) {
                var workArea = mSaveState.WorkAreas[i];
                if (workArea.getWorkAreaType().getId() == id) {
                    float distance = Vector3.Distance(position, workArea.getPosition());
                    if (distance < bestDistance) {
                        bestDistance = distance;
                        result = workArea;
                    }
                }
            }
            return result;
        }

        public List<WorkArea> findSameNearbyWorkAreas(WorkAreaEntity entity, float radius) {
            List<WorkArea> list = new List<WorkArea>();
            int count = mSaveState.WorkAreas.Count;
            float sqrMaxDistance = radius * radius;
            for (int i = 0; i < count; ++i) {
                var area = mSaveState.WorkAreas[i];
                if ((entity.getPosition() - area.getPosition()).sqrMagnitude < sqrMaxDistance) {
                    if (entity.getWorkArea() != area) {
                        list.Add(area);
                    }
                }
            }
            return list;
        }

        public int countTasks(WorkArea workArea, Task excludeTask) {
            int count = 0;
            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {
                var task = mSaveState.Tasks[i];
                if (task != excludeTask && task.getWorkAreaId() == workArea.getId()) {
                    count += 1;
                }

            }
            return count;
        }

        public int countTaskResources(WorkArea workArea, Task excludeTask, ResourceType resourceType) {
            int count = 0;
            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {
                var task = mSaveState.Tasks[i];
                if (task != excludeTask && task.getWorkAreaId() == workArea.getId()) {
                    count += task.getPredictedProducedResources(resourceType);
                }

            }
            return count;
        }

        public bool anyTasks(string typeName, int minPerformers) {
            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {
                var task = mSaveState.Tasks[i];
                if (task.GetType().Name == typeName && task.getPerformerCount() >= minPerformers) {
                    return true;
                }
            }
            return false;
        }

        public bool anyWorkAreas(string id, int maxWorkers) {
            var workAreaCount = mSaveState.WorkAreas.Count;
            for (int i = 0; i < workAreaCount; ++i) {
                var workArea = mSaveState.WorkAreas[i];
                if (workArea.getWorkAreaType().getId() == id && workArea.getMaxTasks() >= maxWorkers) {
                    return true;
                }
            }

            return false;
        }
        public bool anyTask<T>(PhysicalEntityType physicalEntityType) where T : Task {
            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {
                Task task = mSaveState.Tasks[i];
                if (task is T) {
                        PhysicalEntity entity = task.getTargetEntity();
                        if (entity != null && entity.getPhysicalEntityType() == physicalEntityType) {
                            return true;
                        }

                }
            }
            return false;
        }

        public bool anyTask<T>() where T : Task {
            int taskCount = mSaveState.Tasks.Count;
            for (int i = 0; i < taskCount; ++i) {
                Task task = mSaveState.Tasks[i];
                if (task is T) {
                    return true;
                }
            }
            return false;
        }

        public int getWorkAreaTypeCount() {
            return mWorkAreaTypes.Length;
        }

        public WorkAreaType getWorkAreaType(int i) {
            return mWorkAreaTypes[i];
        }

        public int getWorkAreaCount() {
            return mSaveState.WorkAreas.Count;
        }

        public WorkArea getWorkArea(int i) {
            return mSaveState.WorkAreas[i];
        }

        public int getWorkAreaIndex(WorkArea workArea) {
            int count = mSaveState.WorkAreas.Count;
            for (int i = 0; i < count; ++i) {
                if (mSaveState.WorkAreas[i] == workArea) {
                    return i;
                }
            }
            return -1;
        }

        public void selectWorkArea(float offset) {

            var selection = Selection.CurrentInstance;
            int workAreaCount = mSaveState.WorkAreas.Count;
            if (workAreaCount > 0) {
                var camera = GameCamera.CurrentInstance;
                var cameraPosition = camera.getPosition();
                var cameraNormal = Vector3.Cross(Constants.Vector3Up, camera.getDirection()).normalized;
                
                var bestArea = mSaveState.WorkAreas[0];
                float bestScore = workAreaSelectScore(bestArea, offset, cameraPosition, cameraNormal);
                for (int i = 1; i < workAreaCount; ++i) {
                    var currentArea = mSaveState.WorkAreas[i];
                    float currentScore = workAreaSelectScore(mSaveState.WorkAreas[i], offset, cameraPosition, cameraNormal);
                    if (currentScore < bestScore) {
                        bestArea = currentArea;
                        bestScore = currentScore; 
                    }
                }

                selection.clear();
                selection.select(WorkAreaEntity.create(bestArea));
                GameCamera.CurrentInstance.focus(bestArea.getPosition());

            }
        }

        private float workAreaSelectScore(WorkArea workArea, float direction, Vector3 cameraPosition, Vector3 cameraNormal) {
            
            if (Selection.CurrentInstance.isSelected(workArea)) {
                return float.MaxValue;
            }

            var toArea = workArea.getPosition() - cameraPosition;
            var dot = Vector3.Dot(toArea, cameraNormal);
            if (dot * direction < 0.0f) {
                return 100000.0f - Mathf.Abs(dot);
            }
            else return Mathf.Abs(dot);

        }

        public void refreshWorkAreaTasks(Task task) {

            int workAreaId = task.getWorkAreaId();
            if (workAreaId >= 0) {

                int workAreaCount = mSaveState.WorkAreas.Count;
                for (int i = 0; i < workAreaCount; ++i) {
                    if (mSaveState.WorkAreas[i].getId() == workAreaId) {
                        spawnTasks(mSaveState.WorkAreas[i], task);
                    }
                }
            }
        }
        
        public EntityAmounts calculatePredictedTreeProduction() {
            
            EntityAmounts entityAmounts = new EntityAmounts();
            for (int i = 0; i < mSaveState.Tasks.Count; ++i) { 
                TaskTerrain taskTerrain = mSaveState.Tasks[i] as TaskTerrain;
                if (taskTerrain is TaskHarvest || taskTerrain is TaskCollect) { 
                    TreeRef treeRef = (TreeRef) taskTerrain.getTerrainRef();
                    TreePrototypeParameters treePrototypeParameters = TerrainManager.CurrentInstance.getTreePrototype(treeRef);
                    if (treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Collection ||
                        treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting) {
                        entityAmounts.add(treePrototypeParameters.GameplayParameters.ProducedResources);
                    }
                    if (treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection ||
                        treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting) {
                        entityAmounts.add(treePrototypeParameters.SecondaryGameplayParameters.ProducedResources);
                    }
                }
            }
            return entityAmounts;
        }

        public int calculateUnassignedTaskCount(int treePrototypeIndex) {
            int taskCount = mSaveState.Tasks.Count;
            int count = 0;
            for (int i = 0; i < taskCount; ++i) {

                var taskPlant = mSaveState.Tasks[i] as TaskPlant;
                if (taskPlant != null) {
                    Human performer = taskPlant.getPerformer();
                    if (performer == null || !performer.isPlanting()) {
                        if (taskPlant.getPlant().getPlantType().getTreePrototypeIndex() == treePrototypeIndex) {
                            count += 1;
                        }
                    }
                }

                var taskHarvest = mSaveState.Tasks[i] as TaskHarvest;
                if (taskHarvest != null) {
                    Human performer = taskHarvest.getPerformer();
                    if (performer == null || !performer.isHarvesting()) {
                        if (taskHarvest.getTree().getTreePrototypeIndex() == treePrototypeIndex) {
                            count += 1;
                        }
                    }
                }
            }
            return count;
        }

        public int countBuildTasks(BuildableType buildableType) {
            int taskCount = mSaveState.Tasks.Count;
            int count = 0;
            for (int i = 0; i < taskCount; ++i) {

                var taskPlant = mSaveState.Tasks[i] as TaskBuild;
                if (taskPlant != null) {
                    if (taskPlant.getTargetEntity().getEntityType() == buildableType) {
                        count += 1;
                    }
                }
            }
            return count;
        }

        public float getWorkLoad() {
            var residentCount = EntityManager.CurrentInstance.getResidentCount();
            if (residentCount > 0) {
                return (float)mSaveState.Tasks.Count / residentCount;
            }
            else return 0.0f;
        }

       

        public void cancelConstruction(Buildable buildable) {
            if (!buildable.isBuilt()) {
                if (TaskManager.CurrentInstance.anyTasksTargeting<TaskBuild>(buildable)) {
                    TaskManager.CurrentInstance.cancelTasks(new TaskTarget(buildable));
                }
                else {
                    EntityManager.CurrentInstance.destroyPhysicalEntity(buildable);
                }

                // request refresh 
                GameGuiManager.CurrentInstance.requestRefresh(buildable);
                Transport transport = buildable as Transport;
                if (transport != null && transport.getProducerStructure() != null) {
                    GameGuiManager.CurrentInstance.requestRefresh(transport.getProducerStructure());
                }
            }
        }
    }
}
