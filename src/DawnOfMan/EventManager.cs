/*
 * Tracks scenario events and a set of elapsed-time counters that are saved with the game.
 * initState builds one trigger record per scenario event for a new game, and init fits saved
 * records to the current event list. onNewGame, onLoadGame and update then run events for their
 * reasons. Other managers read the timers through the getters and reset them through onGoalSet,
 * onShowMessage and onEraUnlocked. runEvents evaluates each event against its record's Triggered
 * flag and runs the event when its condition passes.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class EventManager : TransientSingleton<EventManager>, SelfSerializable {

        public EventManager() { }

        /// <summary>
        /// Links an event by its index in the scenario's event list to whether it has fired; the
        /// record at index i must match event i.
        /// </summary>
        class ScenarioEventData
        {
            public ScenarioEventData() { }
            public ScenarioEventData(int eventIndex)
            {
                Event = new ScenarioEventRef(eventIndex);
                Triggered = false;
            }
            public ScenarioEventRef Event;
            public bool Triggered = false;
        };

        /// <summary>
        /// Counters in seconds. GameTimeElapsed adds the scaled step, and the rest add the real
        /// step.
        /// </summary>
        class SaveState
        {
            public double RealTimeElapsed = 0.0;
            public double GameTimeElapsed = 0.0;
            public double EraRealTimeElapsed = 0.0;
            public double PrimalVisionTimeElapsed = 0.0;
            public double EventTriggeredTimeElapsed = 0.0;
            public double MessageTimeElapsed = 0.0;
            public double GoalsCompletedTimeElapsed = 0.0;
            public ScenarioEventData[] EventData;
        };

        SaveState mSaveState = new SaveState();

        public void initState()
        {
            ScenarioEvent[] events = Scenario.CurrentInstance.getEvents();
            if (events != null)
            {
                int count = events.Length;
                mSaveState.EventData = new ScenarioEventData[count];
                for (int i = 0; i < count; ++i)
                {
                    mSaveState.EventData[i] = new ScenarioEventData(i);
                }
            }
        }

        /// <summary>
        /// Records are kept by index. If the save has 5 records and the scenario now has 7, the
        /// array grows to 7 and only records 5 and 6 are new. Fewer events cut the array down, and
        /// saved Triggered flags stay with their index.
        /// </summary>
        public void init()
        {
            ScenarioEvent[] events = Scenario.CurrentInstance.getEvents();
            if (events != null)
            {
                // Add/Remove new events
                int numSavedEvents = mSaveState.EventData != null ? mSaveState.EventData.Length : 0;

                if (events.Length != numSavedEvents)
                {
                    System.Array.Resize(ref mSaveState.EventData, events.Length);
                }

                for (int i = numSavedEvents; i < events.Length; ++i)
                {
                    mSaveState.EventData[i] = new ScenarioEventData(i);
                }
            }
        }

        public void onNewGame()
        {
            // NewGame runs before InitGame, and the initial animal population spawns only after
            // both. A loaded game runs InitGame alone.
            runEvents(EventReason.NewGame);
            runEvents(EventReason.InitGame);

            FaunaManager.CurrentInstance.initialPopulationSpawn();
        }

        public void onLoadGame()
        {
            runEvents(EventReason.InitGame);
        }

        public void update(float timeStep, float scaledTimeStep)
        {

            mSaveState.GameTimeElapsed += scaledTimeStep;
            mSaveState.EraRealTimeElapsed += timeStep;
            mSaveState.RealTimeElapsed += timeStep;
            mSaveState.EventTriggeredTimeElapsed += timeStep;

            // The message timer stops while a modal panel is open.
            if (!GuiManager.Instance.anyModalPanels())
                mSaveState.MessageTimeElapsed += timeStep;
            // Set back to zero while any goal is still pending or a modal panel is open, so the
            // value measures time since every current goal was completed.
            if (GoalManager.CurrentInstance.anyPendingGoals() || GuiManager.Instance.anyModalPanels())
                mSaveState.GoalsCompletedTimeElapsed = 0.0;
            else
                mSaveState.GoalsCompletedTimeElapsed += timeStep;

            // Counts only while primal vision stays enabled and starts again from zero after it
            // turns off.
            if (TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
                mSaveState.PrimalVisionTimeElapsed += timeStep;
            else
                mSaveState.PrimalVisionTimeElapsed = 0;


            runEvents(EventReason.Update);
        }

        public double getRealTimeElapsed()
        {
            return mSaveState.RealTimeElapsed;
        }

        public double getEraRealTimeElapsed()
        {
            return mSaveState.EraRealTimeElapsed;
        }

        public double getGoalsCompletedTimeElapsed()
        {
            return mSaveState.GoalsCompletedTimeElapsed;
        }

        public double getMessageTimeElapsed()
        {
            return mSaveState.MessageTimeElapsed;
        }

        public double getEventTriggeredTimeElapsed()
        {
            return mSaveState.EventTriggeredTimeElapsed;
        }

        public double getPrimalVisionTimeElapsed()
        {
            return mSaveState.PrimalVisionTimeElapsed;
        }

        public double getGameTimeElapsed()
        {
            return mSaveState.GameTimeElapsed;
        }

        void runEvents(EventReason eventReason)
        {
            ScenarioEventData[] events = mSaveState.EventData;
            if (events != null)
            {
                int count = events.Length;
                for (int i = 0; i < count; ++i)
                {
                    ScenarioEventData eventData = events[i];
                    ScenarioEvent scenarioEvent = eventData.Event.Value;

                    // An event that has fired is skipped afterwards unless it has the
                    // MultipleExecutions flag.
                    if (!eventData.Triggered ||
                        scenarioEvent.hasAnyFlag(EventFlags.MultipleExecutions))
                    {
                        if (scenarioEvent.evaluate(i, eventReason))
                        {
                            // Firing restarts the time-since-last-event timer, and the event is
                            // marked before it runs.
                            mSaveState.EventTriggeredTimeElapsed = 0;
                            eventData.Triggered = true;
                            eventData.Event.Value.run(Scenario.CurrentInstance);
                        }
                    }
                }
            }
        }

        public bool isEventTriggered(string id)
        {
            // Walks the saved records and the scenario's events in step by index. It returns true
            // if any event with this id has fired.
            int count = mSaveState.EventData.Length;
            ScenarioEvent[] scenarioEvents = Scenario.CurrentInstance.getEvents();
            for (int i = 0; i < count; ++i)
            {
                if (scenarioEvents[i].getId() == id && mSaveState.EventData[i].Triggered)
                    return true;
            }

            return false;
        }

        public bool isEventTriggered(int index)
        {
            return mSaveState.EventData[index].Triggered;
        }

        public override void destroy()
        {
            base.destroy();
            // Clearing the state means no other member may be called after destroy.
            mSaveState = null;
        }

        public void onGoalSet() { mSaveState.GoalsCompletedTimeElapsed = 0; }

        public void onShowMessage() { mSaveState.MessageTimeElapsed = 0; }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public void onEraUnlocked()
        {
            mSaveState.EraRealTimeElapsed = 0;
        }
    };
}
