/*
 * Samples a fixed set of game statistics for charts. tick accumulates time, and each time 400
 * units pass, track reads every TrackedVariable and appends its value to the matching history
 * list, capped at 48 entries. The histories live in State, so they are saved and loaded by the
 * serializer, while the variable list is rebuilt in code. init must run before tick so that a
 * history exists for each variable, index for index.
 */
using System.Collections.Generic;

namespace DawnOfMan
{
using MeldeMex;

public class ChartsManager: TransientSingleton<ChartsManager>, SelfSerializable
{
    /// <summary>
    /// Order matters: index i here pairs with TrackedData[i] in saved state and with the index
    /// passed to getTrackedVariable and getTrackedVariableValues.
    /// </summary>
    private TrackedVariable[] mTrackedVariables = new TrackedVariable[] {
        new TrackedFlagged<Resource>(EntityFlags.Food, StringList.get("tracked_variable_food"), GlobalResources.getIcon(Icon.Food)),
        new TrackedResource("straw"),
        new TrackedPopulation(),
        new TrackedFlagged<Animal>(EntityFlags.Domestic, StringList.get("tracked_variable_domestic_animals"), GlobalResources.getIcon(Icon.DomesticAnimals)),
        new TrackedWorkload()
    };

    private const int TrackedValues = 48;
    
    private const float ChartPeriod = 400f;

    class TrackedData
    {
        public List<int> Values;

        public void addValue(int value) {
            Values.Add(value);
            // Drops the oldest samples first, so the list keeps the 48 most recent values in
            // chronological order.
            while (Values.Count > ChartsManager.TrackedValues) {
                Values.RemoveAt(0);
            }
        }
    }

    private class State
    {
        public TrackedData[] TrackedData;
        public float ChartTime = 0f;
    }
    private State mState = new State();

    public ChartsManager()
    {
    }
    
    public void init()
    {
        // Loaded histories are kept unless there are none or there are fewer than there are
        // variables. In that case every history is replaced with an empty list and the old samples
        // are discarded.
        if (mState.TrackedData == null || mTrackedVariables.Length > mState.TrackedData.Length)
        {
            mState.TrackedData = new TrackedData[mTrackedVariables.Length];

            for (int trackedVariableIndex = 0; trackedVariableIndex < mTrackedVariables.Length; ++trackedVariableIndex) {
                mState.TrackedData[trackedVariableIndex] = new TrackedData();
                mState.TrackedData[trackedVariableIndex].Values = new List<int>();
            }
        }
    }

    public void tick(float timeStep)
    {
        mState.ChartTime += timeStep;

        // Subtracting the period rather than zeroing keeps the overshoot: reaching 405 samples
        // once and leaves 5 toward the next period. A single step longer than 800 still samples
        // only once.
        if (mState.ChartTime > ChartsManager.ChartPeriod)
        {
            mState.ChartTime -= ChartsManager.ChartPeriod;
            track();
        }
    }

    private void track()
    {
        for (int trackedVariableIndex = 0; trackedVariableIndex < mTrackedVariables.Length; ++trackedVariableIndex) {
            mState.TrackedData[trackedVariableIndex].addValue(mTrackedVariables[trackedVariableIndex].getValue());
        }
    }
    
    public int getTrackedVariableCount()
    {
        return mTrackedVariables.Length;
    }
    
    public TrackedVariable getTrackedVariable(int i)
    {
        return mTrackedVariables[i];
    }
    
    public List<int> getTrackedVariableValues(int i)
    {
        return mState.TrackedData[i].Values;
    }
      
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
        serializer.serialize(mState, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
