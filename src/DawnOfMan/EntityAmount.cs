/*
 * Pairs an entity type reference with an integer count, and converts to and from "id:amount" text
 * through toString and fromString. The type is held as an EntityTypeRef, either built from a type
 * object or from an id string, and every accessor reads it through Value. Counts can be changed in
 * place with add, remove and setAmount. clone builds a new instance from the current type and
 * amount, so changing the clone's count leaves the original alone.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
    public class EntityAmount : StringSerializable
    {
        /// <summary>
        /// Leaves the type reference unset; fromString is what fills both fields.
        /// </summary>
        public                              EntityAmount()
        {
        }

        public                              EntityAmount(EntityType entityType, int amount)
        {
            mEntityType = new EntityTypeRef<EntityType>(entityType);
            mAmount     = amount;
        }

        public                              EntityAmount(string entityTypeId, int amount)
        {
            mEntityType = new EntityTypeRef<EntityType>(entityTypeId);
            mAmount     = amount;
        }

        public          override    string ToString()
        {
            return toString();
        }

        public                      string toString()
        {
            // e.g. a type with id "a" and amount 5 gives "a:5", the same form fromString reads.
            return mEntityType.Value.getId() + ":" + mAmount;
        }

        public                      void   fromString(string str)
        {
            // The text must hold exactly one colon: "a:5" splits into two parts, while "a" or
            // "a:5:1" throws; int.Parse throws when the amount is not an integer.
            string[] values = str.Split(new char[] { ':' });
            if( values.Length != 2 )
            {
                throw new GameException("Invalid entity amount string: '" + str + "'");
            }

            mEntityType = new EntityTypeRef<EntityType>(values[0]);
            mAmount     = int.Parse(values[1]);
        }

        public                      EntityType  getEntityType()
        {
            return mEntityType.Value;
        }

        public                      ResourceType getResourceType()
        {
            // An explicit cast, so it throws InvalidCastException when the type is not a
            // ResourceType.
            return (ResourceType)mEntityType.Value;
        }

        public                       string      getEntityTypeId()
        {
            return mEntityType.Value.getId();
        }

        public                      int         getAmount()
        {
            return mAmount;
        }

        public                      void        add(int amount)
        {
            mAmount += amount;
        }

        public                      void        remove(int amount)
        {
            // Throws when the current amount is zero or less.
            if( mAmount > 0 )
            {
                mAmount -= amount;
            }
            else
            {
                throw new Exception("Not enough amount to remove: " + mEntityType.Value.getName());
            }
        }

        public                      void        setAmount(int amount)
        {
            mAmount = amount;
        }

        
        public                      EntityAmount clone()
        {
            return new EntityAmount(mEntityType.Value, mAmount);
        }


        private                     EntityTypeRef<EntityType> mEntityType;
        private                     int         mAmount;
    }
}
