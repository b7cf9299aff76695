/*
 * Places a marker model in the world above a saved position while its goal conditions hold, and
 * removes it when they stop holding. tick creates or destroys the object as isValid changes, and
 * only the position, scale and goals are saved.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class LocationMarker : SelfSerializable
    {
        private class SaveState
        {
            public Vector3 Position;
            public float Scale;
            public GoalRef RequiredGoal = new GoalRef();
            public GoalRef ExcludedGoal = new GoalRef();
        }

        private SaveState mSaveState = new SaveState();
        /// <summary>
        /// Spawned model; null until a tick finds the marker valid.
        /// </summary>
        private GameObject mMarkerOject = null;
        private Material mMaterial = null;

        public LocationMarker()
        {
        }

        public LocationMarker(Vector3 position, float scale)
        {
            mSaveState.Position = position;
            mSaveState.Scale = scale;
        }

        public Vector3 getPosition()
        {
            return mSaveState.Position;
        }

        public float getScale()
        {
            return mSaveState.Scale;
        }

        public void setRequiredGoal(Goal goal)
        {
            mSaveState.RequiredGoal.Value = goal;
        }

        public void setExcludedGoal(Goal goal)
        {
            mSaveState.ExcludedGoal.Value = goal;
        }

        public void tick()
        {
            // Unity's overloaded equality makes a destroyed object compare equal to null, so after
            // removal a later tick can spawn the model again once isValid holds.
            if(mMarkerOject == null)
            {
                if(isValid())
                {
                    mMarkerOject = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.LocationMarker));
                    // Raised four units above the saved position.
                    mMarkerOject.transform.position = getPosition() + Constants.Vector3Up * 4.0f;
                    mMarkerOject.transform.name = "LocationMarker";
                    // Renderer.material hands back a per-object material instance, which destroy
                    // releases separately.
                    mMaterial = mMarkerOject.GetComponent<Renderer>().material;
                    mMaterial.SetFloat(ShaderId.Scale, mSaveState.Scale);

                }
            }
            else
            {
                if(!isValid())
                {
                    GameObject.Destroy(mMarkerOject);
                }
            }
        }

        public void destroy()
        {
            GameObject.Destroy(mMarkerOject);
            GameObject.Destroy(mMaterial);
        }

        private bool isValid()
        {
            // The marker shows only from the completion of ExcludedGoal until the completion of
            // RequiredGoal, and an unset goal adds no condition. Example: with both set, it
            // appears once ExcludedGoal completes and disappears once RequiredGoal does.
            if(mSaveState.ExcludedGoal.Value != null)
            {
                if(!TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.ExcludedGoal.Value))
                {
                    return false;   
                }
            }

            return mSaveState.RequiredGoal.Value == null || !TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.RequiredGoal.Value);
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serializeCondensed(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserializeCondensed(mSaveState, deserializerState);
        }
        
    }
}
