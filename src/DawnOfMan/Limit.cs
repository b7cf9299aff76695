/*
 * Stores one stockpile limit, keyed either by a subcategory or by a single entity type, as a kind
 * (infinity, amount or percentage) plus a number kept in a serializable SaveState. setLimitIndex
 * turns a UI selection index into Options into that pair, and getValueOptionIndex turns the pair
 * back into an index. getAmountToLimit turns the pair into how many more units may exist, reading
 * the resident count for percentages. Icon, name and tooltip come from the entity type when one is
 * set, otherwise from the subcategory.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
    public class Limit : SelfSerializable
    {
        public Limit()
        {
            mState = new SaveState();
        }

        /// <summary>
        /// Relies on the mState field initializer having created the SaveState before this body
        /// runs; the entity reference keeps its default value.
        /// </summary>
        public Limit(SubCategory category, LimitType limitType, int amount = 0)
        {
            mState.SubCategory = category;
            mState.Type = limitType;
            mState.Amount = amount;
        }

        /// <summary>
        /// The subcategory stays at the SubCategory.Count default, so a subcategory lookup picks
        /// this limit only if the searched subcategory is also Count.
        /// </summary>
        public Limit(EntityType entityType, LimitType limitType, int amount = 0)
        {
            mState.EntityType = new EntityTypeRef<EntityType>(entityType);
            mState.Type = limitType;
            mState.Amount = amount;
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
        /// The infinity entry is checked by position first because its text is a localized string
        /// that int.Parse could not read. For example, index 15 is "50%" and gives Percentage 50,
        /// and index 6 is "10" and gives Amount 10.
        /// </summary>
        public void setLimitIndex(int limit)
        {
            string amount = Options[limit];
            if (limit == getInfIndex())
            {
                mState.Type = LimitType.Infinity;
                mState.Amount = 0;
            }
            else
            {
                if (amount.EndsWith("%"))
                {
                    mState.Type = LimitType.Percentage;
                    mState.Amount = int.Parse(amount.Replace("%", ""));
                }
                else
                {
                    mState.Type = LimitType.Amount;
                    mState.Amount = int.Parse(Options[limit]);
                }
            }
        }

        public EntityType getEntityType()
        {
            return mState.EntityType.Value;
        }

        public SubCategory getSubCategory()
        {
            return mState.SubCategory;
        }

        public UnityEngine.Texture2D getIcon()
        {
            if (getEntityType() != null)
            {
                return getEntityType().getIcon();
            }

            return GlobalResources.getCategoryIcon(mState.SubCategory);
        }

        public string getName()
        {
            if (getEntityType() != null)
            {
                return getEntityType().getName();
            }

            return ResourceType.getSubCategoryName(mState.SubCategory);
        }

        /// <summary>
        /// Reverses setLimitIndex by rebuilding the option text. An amount absent from Options,
        /// such as Amount 7, makes IndexOf return -1, which Max clamps to index 0, the "0" entry.
        /// </summary>
        public int getValueOptionIndex()
        {
            switch (mState.Type)
            {
                case LimitType.Infinity:
                {
                    return getInfIndex();
                }
                case LimitType.Percentage:
                {
                    return UnityEngine.Mathf.Max(0, Array.IndexOf(Options, mState.Amount + "%"));
                }
                default:
                {
                    return UnityEngine.Mathf.Max(0, Array.IndexOf(Options, mState.Amount.ToString()));    
                }
            }    
        }

        /// <summary>
        /// The infinity option is kept as the last element of Options, which is index 20 with the
        /// current 21 entries.
        /// </summary>
        private int getInfIndex()
        {
            return Options.Length - 1;
        }

        /// <summary>
        /// Returns how many more units may exist given the current count, and goes negative once
        /// the limit is exceeded. For percentages, 13 residents at 50% allow 13 * 50 / 100 = 6 by
        /// integer division, so with 4 owned it returns 2.
        /// </summary>
        public int getAmountToLimit(int amount)
        {
            switch (mState.Type)
            {
                case LimitType.Infinity:
                {
                    return int.MaxValue;
                }
                case LimitType.Percentage:
                {
                    int percentage = EntityManager.CurrentInstance.getResidentCount() * mState.Amount / 100;
                    return percentage - amount;
                }
                default:
                {
                    return mState.Amount - amount;
                }
            }
        }

        /// <summary>
        /// Infinity is the fall-through case, so any type other than Amount or Percentage gets the
        /// infinity text.
        /// </summary>
        public string getTooltip()
        {
            if (mState.Type == LimitType.Amount)
            {
                return StringList.get("tooltip_resource_limit_amount", getName(), mState.Amount.ToString());
            }
            
            if (mState.Type == LimitType.Percentage)
            {
                return StringList.get("tooltip_resource_limit_percentage", getName(), mState.Amount.ToString());
            }

            return StringList.get("tooltip_resource_limit_infinity", getName());
        }
        
        public const string InfinityString = "Inf";

        /// <summary>
        /// Index order matters because setLimitIndex and getValueOptionIndex map between these
        /// positions and the stored kind and number, and the last entry must stay the infinity one.
        /// The array is built once when the class is initialized, so the last entry holds the
        /// localized text of that moment.
        /// </summary>
        public static readonly string[] Options =
        {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "10",
            "15",
            "20",
            "25",
            "30",
            "40",
            "50",
            "100",
            "25%",
            "50%",
            "75%",
            "100%",
            "125%",
            "150%",
            StringList.get("inf")
        }; 

        private SaveState mState = new SaveState();

        /// <summary>
        /// The default state is an unbounded limit with no entity type and SubCategory.Count as the
        /// subcategory.
        /// </summary>
        private class SaveState {
            public SubCategory SubCategory = SubCategory.Count;
            public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
            public int Amount = 0;
            public LimitType Type = LimitType.Infinity;
        }
    }
}
