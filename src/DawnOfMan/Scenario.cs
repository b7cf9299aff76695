/*
 * Reads a scenario definition file into a private State object and exposes its locations, goals,
 * events, milestones and disasters through the Scenario singleton. Scenario.load fills that state
 * through a Deserializer, records the chosen location index and passes the environment, map size
 * and location to the terrain manager. ScenarioEvent decides from required events, flags and a
 * logical condition whether it should fire, then runs its actions. ScenarioEventRef stores an
 * event as its index in the current scenario's event array. ScenarioMetadata reads the same
 * scenario file by id, passing "events" to the Deserializer where Scenario.load passes null.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Until load runs, every array in the state is null and mId is unset. Accessors that index
    /// Locations, such as getLocation and getLocationName, therefore need load to have run first.
    /// </summary>
    public class Scenario : TransientSingleton<Scenario>
    {
        public static readonly string DefaultLoadingScreen = "loading_screen_default";
        public static readonly string TutorialPath = "Scenarios/Tutorial/tutorial.scn";
        private Vector3 mStartLocation;
        private State mState;
        private string mId;
        private const string EnvironmentsFolder = "Environments";
        public const string ScenarioPath = "Scenarios";
        public const string ScenarioListPath = "Scenarios/scenario_list";

        public Scenario()
        {
            mState = new State();
        }

        public void load(string path, int locationIndex)
        {
            // The id is the file name without its extension. For TutorialPath it is "tutorial", so
            // getName looks up the string key "scenario_tutorial".
            mId = System.IO.Path.GetFileNameWithoutExtension(path);

            Deserializer deserializer = new Deserializer(path, null);
            // Action and condition types are added to this deserializer before deserialize(mState)
            // reads the file, because events in the file contain actions and conditions.
            ScenarioAction.addAllToDeserializer(deserializer);
            LogicalCondition.addAllToDeserializer(deserializer);
            deserializer.deserialize(mState);
            deserializer.close();

            // The index is not range-checked. A value outside Locations throws on the next line,
            // and so does a file that defines no Locations.
            mState.LocationIndex = locationIndex;
            ScenarioLocation location = mState.Locations[locationIndex];

            // The environment name is joined onto the Environments folder. For example, an
            // Environment of "temperate" gives "Environments/temperate".
            TerrainManager.CurrentInstance.setScenarioParameters(EnvironmentsFolder + "/" + location.Environment, mState.Size, location);
        }

        public ScenarioLocation getLocation()
        {
            return mState.Locations[mState.LocationIndex];
        }

        public ScenarioCategory getCategory()
        {
            return mState.Category;
        }

        public ScenarioEvent[] getEvents()
        {
            return mState.Events;
        }

        public Goal[] getGoals()
        {
            return mState.Goals;
        }

        public int getMilestoneCount()
        {
            // A file without milestones leaves Milestones null. Returning 0 then lets callers loop
            // from 0 to the count with getMilestone and not touch the null array.
            if (mState.Milestones != null)
                return mState.Milestones.Length;
            else return 0;
        }

        public Milestone getMilestone(int i)
        {
            return mState.Milestones[i];
        }

        public string getId()
        {
            return mId;
        }

        public string getName()
        {
            return StringList.get("scenario_" + mId);
        }

        /// <summary>
        /// This is a linear search by DisasterType. If two entries share a type, the first one is
        /// returned. It returns null when nothing matches or the file defined no disasters.
        /// </summary>
        public ScenarioDisaster findDisaster(string id)
        {
            if (mState.Disasters != null)
            {
                for (int i = 0; i < mState.Disasters.Length; ++i)
                {
                    if (mState.Disasters[i].DisasterType == id)
                    {
                        return mState.Disasters[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// These initial values stay in place for any field the scenario file leaves out.
        /// </summary>
        private class State
        {
            public string GroupId = null;
            public ScenarioCategory Category = ScenarioCategory.Challenge;
            public bool ShowCompletionIcon = false;
            public int Size = 4;
            public int RequiredMilestones = 0;
            public bool HardcoreModeAllowed = false;

            public ScenarioLocation[] Locations = null;
            public ScenarioDisaster[] Disasters = null;
            public Milestone[] Milestones = null;
            public Goal[] Goals = null;
            public ScenarioEvent[] Events = null;
            public StartingConditions StartingConditions = new StartingConditions();

            public int LocationIndex = 0;
            public ScenarioAvailability Available = ScenarioAvailability.Soon;
        }

        public static string getScenarioPath(string scenarioId)
        {
            // The tutorial is found through its fixed path. It is not looked up in the scenario
            // list.
            if (scenarioId == "tutorial")
                return TutorialPath;

            List<string> paths = Deserializer.getPathList(ScenarioListPath);
            for (int i = 0; i < paths.Count; ++i)
            {
                string path = paths[i];
                // Each list entry's last path segment is converted by Util.camelCaseToLowerCase
                // before it is compared with the id. A matching entry "Group/Name" returns
                // "Scenarios/Group/Name.scn". The first match wins, and null means no entry
                // matched.
                string actualId = Util.camelCaseToLowerCase(System.IO.Path.GetFileName(path));
                if (actualId == scenarioId)
                    return ScenarioPath + "/" + path + ".scn";
            }

            return null;
        }

        /// <summary>
        /// Unlike findDisaster, a missing id throws an exception instead of returning a sentinel. A
        /// scenario with no goals throws as well.
        /// </summary>
        public int findGoalIndex(string id)
        {
            if (mState.Goals != null)
            {
                int n = mState.Goals.Length;
                for (int i = 0; i < n; ++i)
                {
                    if (mState.Goals[i].getId() == id)
                        return i;
                }
            }
            throw new System.Exception("Could not find goal with id: " + id);
        }

        public StartingConditions getStartingConditions()
        {
            return mState.StartingConditions;
        }

        public string getLocationName()
        {
            return StringList.get(mState.Locations[mState.LocationIndex].Id);
        }
    }

    class ScenarioDefinitionError : Error
    {
        /// <summary>
        /// The message includes the current scenario's id, so this error can only be built while
        /// Scenario.CurrentInstance exists.
        /// </summary>
        public ScenarioDefinitionError(string message)
            : base("Error in scenario definition: " + Scenario.CurrentInstance.getId() + "\n" + message)
        {
        }
    }

    public class ScenarioDisaster
    {
        public string DisasterType = null;
        /// <summary>
        /// With no override in the file, the period is 3 game years and the variance is 1 game
        /// year.
        /// </summary>
        public TimeValue Period = new TimeValue(3f, TimeUnit.GameYear);
        public TimeValue Variance = new TimeValue(1f, TimeUnit.GameYear);
    }

    public class ScenarioEntityData
    {
        public EntityTypeRef<EntityType> EntityType;
        public int Amount;
        public Placement Placement;
        public float Radius = 2f;
        public Age Age = Age.Count;
        public Gender Gender = Gender.Count;

        /// <summary>
        /// Placement defaults to Random here, not in the field initializer. Amount stays 0 and
        /// EntityType stays unset until deserialization fills them.
        /// </summary>
        public ScenarioEntityData()
        {
            Placement = Placement.Random;
            Age = Age.Count;
            Gender = Gender.Count;
        }

        public ScenarioEntityData(string id, int amount, Placement placement, Age age = Age.Count, Gender gender = Gender.Count)
        {
            EntityType = new EntityTypeRef<EntityType>(id);
            Amount = amount;
            Placement = placement;
            Age = age;
            Gender = gender;
        }
    }

    public class ScenarioEvent : SelfSerializable
    {
        private State mState = new State();

        public ScenarioEvent()
        {
        }

        /// <summary>
        /// The checks run in order. First, a named required event must already have triggered.
        /// Next, when index is above 0 and RequiresPrevious is set, the event at index - 1 must
        /// have triggered. Last, the condition decides the result. Index 0 skips the previous-event
        /// check. An event with no condition never returns true here.
        /// </summary>
        public bool evaluate(int index, EventReason eventReason)
        {
            if (mState.RequiredEvent != null)
            {
                if (!EventManager.CurrentInstance.isEventTriggered(mState.RequiredEvent))
                    return false;
            }

            if (index > 0)
            {
                if (hasAnyFlag(EventFlags.RequiresPrevious))
                {
                    if (!EventManager.CurrentInstance.isEventTriggered(index - 1))
                        return false;
                }
            }

            if (mState.Condition != null)
            {
                return mState.Condition.evaluate(eventReason);
            }

            return false;
        }

        /// <summary>
        /// When ClearUi is set, time speed, primal vision, goals, markers and the camera reference
        /// are reset before any action runs. The actions then see the cleared state.
        /// </summary>
        public void run(Scenario scenario)
        {
            if (hasAnyFlag(EventFlags.ClearUi))
            {
                if (TimeManager.CurrentInstance.getTimeScale() > 1f)
                    TimeManager.CurrentInstance.setNormalSpeed();

                if (PrimalVisionManager.CurrentInstance.isEnabled())
                    PrimalVisionManager.CurrentInstance.toggle();

                GoalManager.CurrentInstance.clearGoals();
                MarkerManager.CurrentInstance.clearLocationMarkers();
                MarkerManager.CurrentInstance.clearUiMarkers();

                GameCamera.CurrentInstance.updateReferencePositionAndRotation();
            }

            if (mState.Actions != null)
            {
                int n = mState.Actions.Length;
                // Actions run one at a time in array order, and each receives the scenario passed
                // in.
                for (int i = 0; i < n; ++i)
                {
                    mState.Actions[i].run(scenario);
                }
            }
        }

        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getId()
        {
            return mState.Id;
        }

        /// <summary>
        /// The result is true if the stored flags share at least one bit with the argument. Passing
        /// several flags ORed together asks whether any of them is set.
        /// </summary>
        public bool hasAnyFlag(EventFlags flags)
        {
            return (mState.Flags & flags) != 0;
        }

        private class State
        {
            public string Id = null;
            public string RequiredEvent = null;
            public LogicalCondition Condition = null;
            public ScenarioAction[] Actions = null;
            public EventFlags Flags = EventFlags.None;
        }
    }

    /// <summary>
    /// The event is serialized as its integer index into the current scenario's Events array, not
    /// as its string id.
    /// </summary>
    public struct ScenarioEventRef : StringSerializable
    {
        private ScenarioEvent mScenarioEvent;
        private int mIndex;

        public ScenarioEventRef(int index)
        {
            mIndex = index;
            // This constructor resolves the event at once, so it needs a loaded
            // Scenario.CurrentInstance whose Events array covers index.
            mScenarioEvent = Scenario.CurrentInstance.getEvents()[index];
        }

        public ScenarioEvent Value
        {
            get
            {
                // After fromString, the cached event is null. The first read of Value then
                // resolves the index against the scenario loaded at that time. An index outside
                // the array throws before the null check is reached.
                if (mScenarioEvent == null)
                {
                    mScenarioEvent = Scenario.CurrentInstance.getEvents()[mIndex];
                    if (mScenarioEvent == null)
                        throw new System.Exception("Could not find event with id: " + mIndex);
                }
                return mScenarioEvent;
            }
        }

        public string toString()
        {
            return mIndex.ToString();
        }

        public void fromString(string str)
        {
            // A string that is not an integer throws. A valid one replaces the index and drops the
            // cached event.
            if (!int.TryParse(str, out mIndex))
                throw new System.Exception("String '" + str + "' is not a valid int, trying to deserialize event");
            mScenarioEvent = null;
        }
    }



    public class ScenarioList
    {
        List<string> mScenarios;

        public ScenarioList()
        {
        }

        /// <summary>
        /// Each call replaces the list with a new one and fills it from the file at path.
        /// </summary>
        public void load(string path)
        {
            mScenarios = new List<string>();
            Deserializer.deserializePath(path, mScenarios);
        }
    }

    public class ScenarioLocation
    {
        public string Id = null;
        public int Seed = 0;
        public string Environment = null;
        public Vector2 MapLocation = Vector2.zero;

        public bool River = true;
        public int Lakes = -1;
        public bool Island = false;

        public Vector2 Position = Constants.Vector2Zero;
    }

    public class MilestoneMetadata
    {
        public string Id = null;
    }

    /// <summary>
    /// Unlike Scenario's internal state, these values default to the Community category and Now
    /// availability. The Milestones and Locations arrays stay null unless the file provides them.
    /// </summary>
    public class ScenarioMetadata
    {
        public string GroupId;
        public string RelativePath;

        public ScenarioCategory Category = ScenarioCategory.Community;
        public int RequiredMilestones = 0;
        public string RequiredScenario = null;
        public MilestoneMetadata[] Milestones = null;
        public bool HardcoreModeAllowed = false;
        public bool CustomSettlementNameAllowed = true;
        public ScenarioLocation[] Locations = null;
        public string[] LoadingScreens = null;
        public bool ShowCompletionIcon = false;
        public ScenarioAvailability Available = ScenarioAvailability.Now;

        public void load(string id)
        {
            // The id is resolved through getScenarioPath, so "tutorial" and the ids derived from
            // the scenario list are both accepted.
            string path = Scenario.getScenarioPath(id);
            Deserializer deserializer = new Deserializer(path, "events");
            deserializer.deserialize(this);
            deserializer.close();
        }
    }
}
