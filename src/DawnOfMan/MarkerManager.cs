/*
 * Holds the UI markers and location markers, ticks them, saves them, and tells the interface
 * whether a valid hint exists for a marker type, building category, entity type, context action,
 * work area or tech. Both lists stay null until the first marker of their kind is added and are
 * set back to null when cleared, which is why every method checks for null. Each query except
 * anyResearchMarkers also requires the marker's isValid to hold.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace DawnOfMan
{
    public class MarkerManager : TransientSingleton<MarkerManager>, SelfSerializable
    {
        private class SaveState
        {
            /// <summary>
            /// Null when no marker of that kind exists.
            /// </summary>
            public List<UiMarker> UiMarkers;
            public List<LocationMarker> LocationMarkers;
        }

        // Save data
        private SaveState mSaveState = new SaveState();
        
        public MarkerManager()
        {
        }
        
        /// <summary>
        /// Location markers own scene objects, so they are destroyed here; UI markers create none.
        /// </summary>
        public override void destroy()
        {
            base.destroy();

            if (mSaveState.LocationMarkers != null)
            {
                for (int i = 0; i < mSaveState.LocationMarkers.Count; i++)
                {
                    mSaveState.LocationMarkers[i].destroy();
                }
            }
        }
        
        /// <summary>
        /// Location markers tick first, then UI markers, whose tick may set or clear the goal
        /// manager's speed hint.
        /// </summary>
        public void tick()
        {
            if (mSaveState.LocationMarkers != null)
            {
                for (int i = 0; i < mSaveState.LocationMarkers.Count; i++)
                {
                    mSaveState.LocationMarkers[i].tick();
                }
            }
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    mSaveState.UiMarkers[i].tick();
                }
            }
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }
        
        /// <summary>
        /// Each marker's model and material are destroyed before the list is dropped, so no model
        /// stays in the scene.
        /// </summary>
        public void clearLocationMarkers()
        {
            if (mSaveState.LocationMarkers != null)
            {
                for (int i = 0; i < mSaveState.LocationMarkers.Count; i++)
                {
                    mSaveState.LocationMarkers[i].destroy();
                }
            }
            mSaveState.LocationMarkers = null;
        }

        public void setLocationMarker(LocationMarker marker)
        {
            if (mSaveState.LocationMarkers == null)
            {
                mSaveState.LocationMarkers = new List<LocationMarker>();
            }

            mSaveState.LocationMarkers.Add(marker);
        }

        /// <summary>
        /// Only drops the list, as UI markers hold no scene objects.
        /// </summary>
        public void clearUiMarkers()
        {
            if (mSaveState.UiMarkers != null)
            {
                mSaveState.UiMarkers = null;
            }
        }

        /// <summary>
        /// Appends without a duplicate check, so the same marker can be added twice.
        /// </summary>
        public void setUiMarker(UiMarker marker)
        {
            if (mSaveState.UiMarkers == null)
            {
                mSaveState.UiMarkers = new List<UiMarker>();
            }

            mSaveState.UiMarkers.Add(marker);
        }

        /// <summary>
        /// True if any marker of this type is valid now; invalid markers are skipped, so a false
        /// result can turn true later as goals change.
        /// </summary>
        public bool anyMarkers(UiMarkerType uiMarkerType)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    if (mSaveState.UiMarkers[i].getType() == uiMarkerType)
                    {
                        if (mSaveState.UiMarkers[i].isValid())
                            return true;
                    }
                }
            }
            return false;
        }

        public bool anyMarkers(BuildableCategory buildableCategory)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    // Assumes that every Build marker's entity type is a StructureType.
                    // The cast throws otherwise.
                    if (mSaveState.UiMarkers[i].getType() == UiMarkerType.Build)
                    {
                        // Only Build markers are checked, matched by the category of their
                        // structure type.
                        StructureType structureType = (StructureType)mSaveState.UiMarkers[i].getEntityType();
                        if (structureType.getCategory() == buildableCategory)
                        {
                            if (mSaveState.UiMarkers[i].isValid())
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both the marker type and the entity type must match; entity types are compared by
        /// reference.
        /// </summary>
        public bool anyMarkers(UiMarkerType uiMarkerType, EntityType entityType)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    if (mSaveState.UiMarkers[i].getType() == uiMarkerType)
                    {
                        if (mSaveState.UiMarkers[i].getEntityType() == entityType)
                        {
                            if (mSaveState.UiMarkers[i].isValid())
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the context action alone, whatever the marker type; markers built without one
        /// hold NumContexts.
        /// </summary>
        public bool anyContextMarkers(ContextActionType contextActionType)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    if (mSaveState.UiMarkers[i].getContextActionType() == contextActionType)
                    {
                        if (mSaveState.UiMarkers[i].isValid())
                            return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Compares the marker's stored work-area id with workAreaType.getId(); markers with no id
        /// are skipped.
        /// </summary>
        public bool anyWorkAreaMarkers(UiMarkerType markerType, WorkAreaType workAreaType)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    if (mSaveState.UiMarkers[i].getType() == markerType)
                    {
                        string workAreaId = mSaveState.UiMarkers[i].getWorkAreaId();
                        if (workAreaId != null && workAreaType.getId() == workAreaId)
                        {
                            if (mSaveState.UiMarkers[i].isValid())
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This query does not call isValid, so a matching research marker counts whatever the
        /// state of its goals.
        /// </summary>
        public bool anyResearchMarkers(TechType tech)
        {
            if (mSaveState.UiMarkers != null)
            {
                for (int i = 0; i < mSaveState.UiMarkers.Count; i++)
                {
                    if (mSaveState.UiMarkers[i].getType() == UiMarkerType.Research)
                    {
                        if (mSaveState.UiMarkers[i].getEntityType() == tech)
                            return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Check this before the two position methods below, which throw when no location marker
        /// exists.
        /// </summary>
        public bool anyLocationMarkers()
        {
            return mSaveState.LocationMarkers != null && mSaveState.LocationMarkers.Count > 0;
        }
        
        public Vector3 getLastLocationMarkerPosition()
        {
            if (mSaveState.LocationMarkers == null || mSaveState.LocationMarkers.Count == 0)
            {
                throw new Exception("No location markers available");
            }
            // Markers are only ever appended, so the last entry is the one most recently added
            // with setLocationMarker.
            return mSaveState.LocationMarkers[mSaveState.LocationMarkers.Count - 1].getPosition();
        }

        public Vector3 getMarkerAveragePosition()
        {
            if (mSaveState.LocationMarkers == null || mSaveState.LocationMarkers.Count == 0)
            {
                throw new Exception("No location markers available");
            }

            Vector3 position = Constants.Vector3Zero;
            for(int i = 0; i < mSaveState.LocationMarkers.Count; i++)
            {
                position += mSaveState.LocationMarkers[i].getPosition();
            }
            // Plain mean of all positions. Example: markers at (0,0,0) and (4,0,2) give (2,0,1).
            position /= mSaveState.LocationMarkers.Count;

            return position;
        }
    }
}
