/*
 * Holds the list of stockpile limits for the current game and answers how many more of a resource,
 * animal, entity type or subcategory may be produced. initState fills the list with defaults built
 * from the entity types registered with EntityTypeManager, and deserialization can restore it
 * instead. One of the two must run before any lookup, since Limits is null until then. Lookups
 * scan the list in order, use the first matching Limit with the current count from EntityManager,
 * and return int.MaxValue when nothing matches, so anything not listed is unlimited.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class LimitsManager : TransientSingleton<LimitsManager>, SelfSerializable
    {
        public override void destroy()
        {
            base.destroy();
        }

        public LimitsManager()
        {
           mState = new SaveState();
        }

        /// <summary>
        /// Entry order is significant because lookups stop at the first match. Subcategory limits
        /// for meat, fish and vegetables come first, then individual resources, tool subcategories,
        /// the sling, transports and domestic animals. Calling this again discards any existing
        /// list.
        /// </summary>
        public void initState()
        {
            mState.Limits = new List<Limit>();
            List<EntityType> Resources = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();
            List<AnimalType> Animals = EntityTypeManager.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic);
            List<TransportType> Transports = EntityTypeManager.CurrentInstance.findAllOfType<TransportType>();

            mState.Limits.Add(new Limit(SubCategory.Meat, LimitType.Infinity));
            mState.Limits.Add(new Limit(SubCategory.Fish, LimitType.Amount, 10));

            mState.Limits.Add(new Limit(SubCategory.Vegetables, LimitType.Infinity));

            for (int i = 0; i < Resources.Count; ++i)
            {
                ResourceType resource = (ResourceType) Resources[i];

                // Tools, food and very heavy resources get no entry of their own unless the next
                // check readmits them.
                bool pass = !resource.hasAnyFlag(EntityFlags.Tool) 
                            && !resource.hasAnyFlag(EntityFlags.Food) 
                            && !resource.hasAnyFlag(EntityFlags.VeryHeavy);

                // Specifically allow food items that also have the Other subcategory
                if (resource.hasAnyFlag(EntityFlags.Food) && resource.getSubCategory() == SubCategory.Other)
                {
                    pass = true;
                }

                if(pass)
                {
                    // The default text follows the Options formats: exactly "Inf" for unbounded, a
                    // trailing % for a share of residents, and otherwise a plain integer;
                    // int.Parse throws if the text is none of these. "Inf" is compared with
                    // InfinityString, not with the localized last entry of Options.
                    string limit = resource.getDefaultLimit();

                    if (limit == Limit.InfinityString)
                    {
                        mState.Limits.Add(new Limit(resource, LimitType.Infinity));
                    }
                    else if (limit.EndsWith("%"))
                    {
                        mState.Limits.Add(new Limit(resource, LimitType.Percentage, int.Parse(limit.Replace("%", ""))));
                    }
                    else
                    {
                        mState.Limits.Add(new Limit(resource, LimitType.Amount, int.Parse(limit)));
                    }
                }
            }

            // Tool limits scale with population through Percentage; for example, Spear at 100%
            // with 20 residents allows 20 spears in total.
            mState.Limits.Add(new Limit(SubCategory.Spear, LimitType.Percentage, 100));
            mState.Limits.Add(new Limit(SubCategory.Knife, LimitType.Percentage, 100));
            mState.Limits.Add(new Limit(SubCategory.Axe, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Fishing, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Sickle, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Pick, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Bow, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Sword, LimitType.Percentage, 50));
            // The sling is limited by its own entity type rather than by a subcategory.
            mState.Limits.Add(new Limit(EntityTypeConstants.CurrentInstance.getSlingType(), LimitType.Percentage, 50));
            
            for (int i = 0; i < Transports.Count; ++i)
            {
                TransportType transportType = Transports[i];
                // Unbuildable transports get no entry, so findLimit returns null for them.
                if (transportType.hasAnyFlag(EntityFlags.Unbuildable))
                {
                    continue;
                }
                
                mState.Limits.Add(new Limit(transportType, LimitType.Infinity));
            }
            
            for (int i = 0; i < Animals.Count; ++i)
            {
                AnimalType animalType = Animals[i];

                // Commensal animals get no entry, so getAmountToLimit(AnimalType) treats them as
                // unlimited.
                if (animalType.hasAnyFlag(EntityFlags.Commensal) == false)
                {
                    mState.Limits.Add(new Limit(animalType, LimitType.Infinity));
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose subcategory equals the resource's or whose entity type is
        /// the resource itself, or null when none does. Because the scan follows list order, an
        /// earlier subcategory entry takes precedence over a later per-resource one.
        /// </summary>
        public Limit findLimit(ResourceType resourceType)
        {
            for(int i = 0; i < mState.Limits.Count; ++i)
            {
                Limit limit = mState.Limits[i];

                if(resourceType.getSubCategory() == limit.getSubCategory() || resourceType == limit.getEntityType())
                {
                    return limit;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Matches only by entity type, so subcategory entries are never returned here.
        /// </summary>
        public Limit findLimit(TransportType transportType)
        {
            for(int i = 0; i < mState.Limits.Count; ++i)
            {
                Limit limit = mState.Limits[i];

                if(transportType == limit.getEntityType())
                {
                    return limit;
                }
            }

            return null;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        /// <summary>
        /// Returns the live list, so changes made through it alter the saved state.
        /// </summary>
        public List<Limit> getLimits()
        {
            return mState.Limits;
        }

        /// <summary>
        /// Each entry is tested by entity type first and then by subcategory, and the first entry
        /// matching either way decides. A per-type match counts only that type, while a subcategory
        /// match counts the whole subcategory. For example, a Fish-subcategory resource hits the
        /// Fish entry (Amount 10) and, with 7 fish in total, returns 3.
        /// </summary>
        public int getAmountToLimit(ResourceType resourceType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; ++i)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == resourceType)
                {
                    return limit.getAmountToLimit(EntityManager.CurrentInstance.getEntityCount(resourceType));
                }
                
                if (limit.getSubCategory() == resourceType.getSubCategory())
                {
                    return limit.getAmountToLimit(EntityManager.CurrentInstance.getSubCategoryCount(limit.getSubCategory()));
                }
            }

            return int.MaxValue;
        }
        
        /// <summary>
        /// Unlike the EntityType overload, which counts all entities of the type, this one counts
        /// only living beings of the player's team. Overload resolution picks it only when the
        /// argument's static type is AnimalType.
        /// </summary>
        public int getAmountToLimit(AnimalType animalType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; ++i)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == animalType)
                {
                    return limit.getAmountToLimit(EntityManager.CurrentInstance.getAliveBeingCount(Team.Player, animalType));
                }
            }
            
            return int.MaxValue;
        }
        
        public int getAmountToLimit(EntityType entityType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; ++i)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == entityType)
                {
                    return limit.getAmountToLimit(EntityManager.CurrentInstance.getEntityCount(entityType));
                }
            }

            return int.MaxValue;
        }
        
        /// <summary>
        /// Entity-type entries keep SubCategory.Count, so they do not match here unless the
        /// argument is Count itself.
        /// </summary>
        public int getAmountToLimit(SubCategory subCategory)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; ++i)
            {
                Limit limit = mState.Limits[i];
                if (limit.getSubCategory() == subCategory)
                {
                    return limit.getAmountToLimit(EntityManager.CurrentInstance.getSubCategoryCount(subCategory));
                }
            }

            return int.MaxValue;
        }

        private SaveState mState;

        private class SaveState
        {
            public List<Limit> Limits;
        }
    }
}
