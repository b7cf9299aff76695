/*
 * Holds when the nearest active animal of the configured type lies within Distance of the most
 * recent location marker. It is false when there is no marker, no such animal, or the configured
 * type is not an animal type.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
public class ConditionEntityNearMarker: LogicalCondition
{
    private class State
    {
        public EntityTypeRef<PhysicalEntityType> EntityType = new EntityTypeRef<PhysicalEntityType>();
        /// <summary>
        /// With the default of 20, squared distances must be below 400, so an animal exactly 20
        /// units away does not count.
        /// </summary>
        public float Distance = 20f;
    }
    private State mState = new State();
    
    public ConditionEntityNearMarker() {
    }
    
    public override bool evaluate(EventReason eventReason)
    {
        if (MarkerManager.CurrentInstance.anyLocationMarkers()) {
            Vector3 markerPosition = MarkerManager.CurrentInstance.getLastLocationMarkerPosition();
            // Only animal types are searched; any other physical entity type leaves the condition
            // false.
            AnimalType animalType = mState.EntityType.Value as AnimalType;
            if (animalType != null) {
                Animal nearestAnimal = EntityManager.CurrentInstance.findNearestActive<Animal>(markerPosition, animalType);
                // Squared distances are compared to avoid a square root; a missing nearest animal
                // yields false.
                if (nearestAnimal != null && (nearestAnimal.getPosition() - markerPosition).sqrMagnitude < mState.Distance * mState.Distance) {
                    return true;
                }
            }
        }
        return false;
    }
    
    public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
    }
}
}
