/*
 * Unlocks technologies when a scenario runs this action, with no message and no knowledge points.
 * If TechEra is set, it unlocks every tech of that era or an earlier one; otherwise it unlocks the
 * single TechType. It throws ScenarioDefinitionError when neither is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionUnlock : ScenarioAction {

        class State
        {
            public EntityTypeRef<TechType> TechType = new EntityTypeRef<TechType>();
            /// <summary>
            /// Era.Count means no era was given, and the single TechType is used instead.
            /// </summary>
            public Era TechEra = Era.Count;
        };

        readonly private State mState = new State();
        
        public ActionUnlock() { }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {

 
            if (mState.TechEra != Era.Count)
            {
                List<EntityType> types = EntityTypeManager.CurrentInstance.getTypeEntities<TechType>();
                for (int i = 0; i < types.Count; ++i)
                {
                    TechType tech = (TechType)types[i];
                    // The comparison uses enum order, so setting a later era also unlocks all
                    // techs of earlier eras.
                    if (tech.getEra() <= mState.TechEra)
                        KnowledgeManager.CurrentInstance.unlockTech(tech,   UnlockTechFlags.NoMessage | 
                                                                            UnlockTechFlags.NoKnowledgePoints);
                }
            }
            else if (mState.TechType.Value != null)
            {
                KnowledgeManager.CurrentInstance.unlockTech(mState.TechType.Value, UnlockTechFlags.NoMessage | 
                                                                                    UnlockTechFlags.NoKnowledgePoints);
            }
            else
            {
                throw new ScenarioDefinitionError("No tech type in unlock action");
            }
        }
    }
}
