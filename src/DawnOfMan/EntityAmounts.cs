using System;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Keeps a list of entity type amounts, used for costs and stock counts. add(EntityType),
    /// setAmount and merge each look for an existing entry, comparing types by reference, and
    /// update it or else append one. The string constructor, add(string) and the params constructor
    /// append entries without merging them. remove subtracts from the first entry of the type and
    /// drops that entry when it reaches zero. The list lives in State so serialize and deserialize
    /// can write it as an array of "id:amount" strings. deserialize appends, so reading into a
    /// non-empty object keeps the old entries. All lookups are linear scans.
    /// </summary>
    public class EntityAmounts : SelfSerializable
    {
        public class State
        {
            public List<EntityAmount> Entries;
        }

        public                              EntityAmounts()
        {
            mState.Entries = new List<EntityAmount>();
        }

        /// <summary>
        /// values is space-separated "id:count" text, e.g. "a:2 b:3" gives two entries.
        /// </summary>
        public                              EntityAmounts(string values)
        {
            mState.Entries = new List<EntityAmount>();
            add(values);
        }

        public                              EntityAmounts(params EntityAmount[] amounts)
        {
            // The list copies the array's references, so the EntityAmount objects are shared with
            // the caller.
            mState.Entries = new List<EntityAmount>(amounts);
        }

        public                              EntityAmounts(ResourceType resourceType)
        {
            mState.Entries = new List<EntityAmount>();
            // Starts with a single unit of resourceType.
            add(resourceType, 1);
        }

        public                      void    serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serializeBaseTypeArray(serializerState.getPropertyName(), mState.Entries.ToArray(), serializerState.getIndentation());
        }

        public                      void    deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            // Entries are appended to the current list rather than replacing it.
            EntityAmount[] entries = (EntityAmount[])BaseTypeUtil.deserializeBaseTypeCollection(deserializerState.getNode(), typeof(EntityAmount[]));
            mState.Entries.AddRange(entries);
        }

        public                      int         getEntryCount()
        {
            return mState.Entries.Count;
        }

        public                      EntityAmount getEntry(int i)
        {
            return mState.Entries[i];
        }

        /// <summary>
        /// Only the first entry of entityType is touched, and a missing type is ignored. An entry
        /// holding zero or less is left as it is. An entry is removed only when the subtraction
        /// leaves exactly zero.
        /// </summary>
        public                      void        remove(EntityType entityType, int amount = 1)
        {
            int count = mState.Entries.Count;
            for( int i=0; i<count; ++i)
            {
                EntityAmount entry = mState.Entries[i];
                if( entry.getEntityType() == entityType )
                {
                    if( entry.getAmount() > 0 )
                    {
                        entry.remove(amount);
                        if( entry.getAmount() == 0 )
                        {
                            // Removing inside the loop is sound because the break right after ends
                            // the scan.
                            mState.Entries.RemoveAt(i);
                        }
                    }

                    break;
                }
            }
        }

        public                      void        remove(int index)
        {
            mState.Entries.RemoveAt(index);
        }

        /// <summary>
        /// Subtracts each entry of resourceAmounts in turn; types missing here are skipped.
        /// </summary>
        public                      void        remove(EntityAmounts resourceAmounts)
        {
            int count = resourceAmounts.getEntryCount();
            for( int i=0; i<count; ++i)
            {
                EntityAmount entry = resourceAmounts.getEntry(i);
                remove(entry.getEntityType(), entry.getAmount());
            }
        }

        public                      void        add(EntityAmounts amounts)
        {
            int count = amounts.getEntryCount();
            for( int i=0; i<count; ++i)
            {
                EntityAmount entry = amounts.getEntry(i);
                add(entry.getEntityType(), entry.getAmount());
            }
        }

        /// <summary>
        /// Returns the new total for the type; e.g. holding 3 and adding 2 returns 5, and a new
        /// type returns amount. A total of zero or below keeps the entry.
        /// </summary>
        public                      int         add(EntityType entityType, int amount = 1)
        {
            int count = mState.Entries.Count;
            for( int i=0; i<count; ++i)
            {
                EntityAmount entry = mState.Entries[i];
                if( entry.getEntityType() == entityType )
                {
                    int totalAmount = entry.getAmount() + amount;
                    entry.setAmount(totalAmount);
                    return totalAmount;
                }
            }

            mState.Entries.Add(new EntityAmount(entityType, amount));
            return amount;
        }

        /// <summary>
        /// Splits on single spaces, then on ':'. Tokens after the second are ignored, so "a:2:9"
        /// reads as a:2. An empty string or a double space yields an empty token, which throws.
        /// </summary>
        public                      void        add(string commaSeparatedValues)
        {
            string[] values = commaSeparatedValues.Split(new char[] { ' ' });
            foreach( string commaSeparatedValue in values )
            {
                string[] tokens = commaSeparatedValue.Split(new char[] { ':' });
                if( tokens.Length < 2)
                {
                    throw new System.Exception("Invalid resource amounts string: '" + commaSeparatedValues + "' not enough tokens");
                }
                int count;
                if( !int.TryParse(tokens[1], out count))
                {
                    throw new System.Exception("Invalid resource amounts string: '" + commaSeparatedValues + "' token is not an int: " + tokens[1] );
                }

                // Appends even when the type is already present, so repeated ids give duplicate
                // entries.
                mState.Entries.Add(new EntityAmount(tokens[0], count));
            }
        }

        /// <summary>
        /// Each entry is cloned, so changes to the copy's counts never reach this list.
        /// </summary>
        public                      EntityAmounts clone()
        {
            EntityAmounts clone = new EntityAmounts();

            clone.mState.Entries = new List<EntityAmount>(mState.Entries.Count);
            for( int i=0; i<mState.Entries.Count; ++i )
            {
                clone.mState.Entries.Add(mState.Entries[i].clone());
            }

            return clone;
        }

        /// <summary>
        /// Adds extraAmounts into this list, leaving extraAmounts unchanged. Types without a match
        /// are appended as clones, so the two lists share no entry objects.
        /// </summary>
        public                      void        merge(EntityAmounts extraAmounts)
        {
            int entryCount = extraAmounts.getEntryCount();
            for( int i=0; i<entryCount; ++i )
            {
                bool found = false;
                EntityAmount extraAmount = extraAmounts.mState.Entries[i];
                for( int j=0; j<mState.Entries.Count; ++j )
                {
                    EntityAmount amount = mState.Entries[j];
                    if( amount.getEntityType() == extraAmount.getEntityType() )
                    {
                        amount.add(extraAmount.getAmount());
                        found = true;
                        break;
                    }
                }

                if( !found )
                {
                    mState.Entries.Add(extraAmount.clone());
                }
            }

        }

        /// <summary>
        /// Sums every entry's amount across all types, e.g. a:2 and b:3 give 5.
        /// </summary>
        public                      int         calculateTotalCount()
        {
            int totalCount = 0;

            int count = mState.Entries.Count;
            for( int i=0; i<count; ++i)
            {
                totalCount += mState.Entries[i].getAmount();
            }

            return totalCount;
        }

        /// <summary>
        /// Returns 0 both when the type is absent and when its entry holds zero.
        /// </summary>
        public                      int         getAmount(EntityType entityType)
        {
            int count = mState.Entries.Count;
            for( int i=0; i<count; ++i)
            {
                if( mState.Entries[i].getEntityType() == entityType )
                {
                    return mState.Entries[i].getAmount();
                }
            }

            return 0;
        }

        public                      bool        isEmpty()
        {
            return mState.Entries.Count == 0;
        }

        /// <summary>
        /// Updates the existing entry or appends a new one; setting 0 keeps the entry.
        /// </summary>
        public                      void        setAmount(EntityType entityType, int amount)
        {
            int count = mState.Entries.Count;
            for( int i=0; i<count; ++i)
            {
                if( mState.Entries[i].getEntityType() == entityType )
                {
                    mState.Entries[i].setAmount(amount);
                    return;
                }
            }

            mState.Entries.Add(new EntityAmount(entityType, amount));
        }


        /// <summary>
        /// Joins entries with single spaces, e.g. "a:2 b:3", which add(string) can parse back; an
        /// empty list gives "none".
        /// </summary>
        public override string      ToString()
        {
            string stringValue = "";
            for( int i=0; i<mState.Entries.Count - 1; ++i )
            {
                stringValue += mState.Entries[i].ToString() + " ";
            }
            if( mState.Entries.Count > 0 )
            {
                stringValue += mState.Entries[mState.Entries.Count - 1].ToString();
            }

            if( stringValue.Length == 0 )
            {
                stringValue = "none";
            }

            return stringValue;
        }

        /// <summary>
        /// Entries holding zero or a negative amount still count as present.
        /// </summary>
        public                      bool        hasEntry(EntityType entityType)
        {
            for( int i=0; i<mState.Entries.Count; ++i )
            {
                if( mState.Entries[i].getEntityType() == entityType )
                {
                    return true;
                }
            }

            return false;
        }


        public                      bool        hasAnyWithFlags(EntityFlags flags)
        {
            for( int i=0; i<mState.Entries.Count; ++i )
            {
                if( mState.Entries[i].getEntityType().hasAnyFlag(flags) )
                {
                    return true;
                }
            }

            return false;
        }

        public                      bool        contains(EntityType entityType)
        {
            for( int i=0; i<mState.Entries.Count; ++i )
            {
                if( mState.Entries[i].getEntityType() == entityType )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts entries, not amounts, so an entry holding zero still makes this true.
        /// </summary>
        public                      bool        anyEntities()
        {            
            return mState.Entries.Count > 0;
        }

        /// <summary>
        /// Sums the amounts of entries whose resource attribute equals attributeValue. Each entry's
        /// type must be a ResourceType or the cast in getResourceType throws; the null check skips
        /// only entries whose type is null.
        /// </summary>
        public                      int         getResourceCount(ResourceAttribute attribute, int attributeValue)
        {
            int resourceCount = 0;
            for( int i=0; i<mState.Entries.Count; ++i )
            {
                ResourceType resourceType = mState.Entries[i].getResourceType();
                if( resourceType != null )
                {
                    if( resourceType.getAttribute(attribute) == attributeValue )
                    {
                        resourceCount += mState.Entries[i].getAmount();
                    }
                }
            }

            return resourceCount;
        }


        private                     State       mState = new State();
    }
}
