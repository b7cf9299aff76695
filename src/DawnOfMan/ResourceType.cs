/*
 * Resource type loaded from its definition file, covering food, materials, tools and clothing.
 * load runs the base load, then replaces the models with an array indexed by ResourceModel: a
 * required main prefab named after the file plus optional Crafting, Projectile and Storage
 * variants. It then sets a default decay time from the flags, deserializes State so the file can
 * override that default, and parses the attribute strings into integer levels. Those levels drive
 * trade value, use count, tooltip icons and the speed and damage table lookups, which index by
 * level minus one. The model getters fall back to the main model when a variant is missing.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class ResourceType : PhysicalEntityType
    {
        public static readonly SubCategory[] FoodSubCategories = new SubCategory[] { SubCategory.Meat, SubCategory.Fish, SubCategory.Vegetables };
        public static readonly SubCategory[] ToolSubCategories = new SubCategory[] { SubCategory.Spear, SubCategory.Knife, SubCategory.Axe, SubCategory.Fishing, SubCategory.Sickle, SubCategory.Pick, SubCategory.Bow, SubCategory.Sword };
        /// <summary>
        /// Holds the tool subcategories except Bow, together with Meat and Fish.
        /// </summary>
        public static readonly SubCategory[] ShowableSubCategories = new SubCategory[] { SubCategory.Meat, SubCategory.Fish, SubCategory.Spear, SubCategory.Knife, SubCategory.Axe, SubCategory.Fishing, SubCategory.Sickle, SubCategory.Pick, SubCategory.Sword };

        private State mState = new State();

        /// <summary>
        /// One level per ResourceAttribute, indexed by the enum value; it stays 0 for any attribute
        /// the file does not name.
        /// </summary>
        public int[] mAttributes = new int[(int)ResourceAttribute.Count];
        private const int MaxUsabilityClothing = 2;
        /// <summary>
        /// Number of level slots shown for attributes other than Warmth and Style, which show 2.
        /// </summary>
        private const int MaxUsability = 4;

        private class State
        {
            public TimeValue DecayTime = default(TimeValue); // if this resource rots, this is how many seconds until that happens
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public float Range = 1.5f;
            public float MeleeRange = 1.5f;
            /// <summary>
            /// Count is the default here when the file names no animation.
            /// </summary>
            public AnimationType AttackMeleeAnimation = AnimationType.Count;
            public AnimationType AttackRangedAnimation = AnimationType.Count;
            public float FuelContent = 0;
            public ProjectileType ProjectileType = ProjectileType.None;
            public Era MinTradeEra = Era.Paleolithic;
            public Era MaxTradeEra = Era.Iron;
            public Color32 PrimalVisionColor = Constants.ColorCyan;
            /// <summary>
            /// Kept as a string, so a value such as "Inf" can be stored.
            /// </summary>
            public string DefaultLimit = "Inf";
            public SubCategory SubCategory = SubCategory.Other;
            public OutfitColorSet OutfitColors = null;
            public SuperEra OutfitEra = SuperEra.Count;
            public Era ForceTraderEra = Era.Count;
        }

        public ResourceType()
        {
        }

        public override void load(string path)
        {
            string nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(path);
            string folderPath = System.IO.Path.GetDirectoryName(path);

            base.load(path);

            // Replaces whatever the base load put in mModels, including any reused clones.
            mModels = new GameObject[(int)ResourceModel.Count];
            string prefabPath = folderPath + "/Prefab" + Util.lowerCaseToCamelCase(nameWithoutExt);
            // The main prefab is loaded with load rather than tryLoad, and a null result throws
            // below; the variant prefabs may be missing and are then left null.
            GameObject mainModel = ResourceUtil.load<GameObject>(prefabPath);
            if (mainModel != null)
            {
                mModels[(int)ResourceModel.Main] = mainModel;
                mModels[(int)ResourceModel.Crafting] = ResourceUtil.tryLoad<GameObject>(prefabPath + "Crafting");
                mModels[(int)ResourceModel.Projectile] = ResourceUtil.tryLoad<GameObject>(prefabPath + "Projectile");
                mModels[(int)ResourceModel.Storage] = ResourceUtil.tryLoad<GameObject>(prefabPath + "Storage");
            }
            else
            {
                throw new System.Exception("Could not find model: " + prefabPath);
            }

            // Init decay time according to type.
            mState.DecayTime = new TimeValue(0, TimeUnit.Seconds);
            if (hasAnyFlag(EntityFlags.RawEdible))
            {
                mState.DecayTime = GameplayConstants.DefaultFoodDecayTime;
            }
            else if (hasAnyFlag(EntityFlags.Food))
            {
                mState.DecayTime = GameplayConstants.DefaultFoodDecayTime;
            }
            else if (hasAnyFlag(EntityFlags.Tool))
            {
                mState.DecayTime.Value = 0;
            }
            else
            {
                mState.DecayTime = GameplayConstants.DefaultResourceDecayTime;
            }

            // Set attributes by name to index.
            Deserializer.deserializePath(path, mState);
            // Keys are the lower-case enum names, so Butchering is read from "butchering".
            // int.Parse throws if the value is not an integer.
            for (ResourceAttribute attribute = ResourceAttribute.Butchering; attribute < ResourceAttribute.Count; attribute++)
            {
                string attributeAmount;
                if (mState.Attributes.TryGetValue(attribute.ToString().ToLower(), out attributeAmount))
                {
                    mAttributes[(int)attribute] = int.Parse(attributeAmount);
                }
            }
            // This only raises a warning, and the attribute levels are kept.
            if (mState.Attributes != null && mState.Attributes.Count > 0 && !hasAnyFlag(EntityFlags.Tool | EntityFlags.Clothing))
            {
                ErrorManager.visualWarning("Resource " + getName() + " has attributes, but is not a tool or an item of clothing");
            }

            // Remove extra spaces and newlines.
            mDescription = mDescription.Trim();
        }

        /// <summary>
        /// A base trade value of 0 is replaced by a calculated value, unless the resource is
        /// flagged Untradeable.
        /// </summary>
        public override int getTradeValue()
        {
            int value = base.getTradeValue();

            if (value == 0 && !hasAnyFlag(EntityFlags.Untradeable))
            {
                return calculateValue();
            }

            return value;
        }

        /// <summary>
        /// Tools and clothing are worth five times their highest attribute level, and anything else
        /// is worth 1. For example, a tool with a maximum level of 3 is worth 15, and a tool with
        /// no attributes is worth 0.
        /// </summary>
        private int calculateValue()
        {
            int value = 1;
            if (hasAnyFlag(EntityFlags.Tool))
            {
                value = getMaxAttribute() * 5;
            }
            else if (hasAnyFlag(EntityFlags.Clothing))
            {
                value = getMaxAttribute() * 5;
            }

            return value;
        }

        /// <summary>
        /// Get the maximum level this resource has in all of its attributes.
        /// </summary>
        public int getMaxAttribute()
        {
            int maxAttribute = 0;
            for (int i = 0; i < mAttributes.Length; i++)
            {
                maxAttribute = Mathf.Max(maxAttribute, mAttributes[i]);
            }
            return maxAttribute;
        }

        /// <summary>
        /// Get the attribute with the highest level.
        /// </summary>
        public ResourceAttribute getPrimaryAttribute()
        {
            // The strict comparison keeps the lowest-indexed attribute when levels tie. When every
            // level is 0 the result stays Count.
            int max = 0;
            var primaryAttribute = ResourceAttribute.Count;
            for (int i = 0; i < mAttributes.Length; i++)
            {
                if (mAttributes[i] > max)
                {
                    primaryAttribute = (ResourceAttribute)i;
                    max = mAttributes[i];
                }
            }
            return primaryAttribute;
        }

        public bool isBetterThan(ResourceType resourceType)
        {
            // The comparison uses the other resource's primary attribute. If that is Count,
            // because the other resource has no attributes, any attribute of this one is better.
            if (resourceType != this && resourceType.getSubCategory() == mState.SubCategory)
            {
                ResourceAttribute primaryAttribute = resourceType.getPrimaryAttribute();
                if (primaryAttribute == ResourceAttribute.Count)
                {
                    return getMaxAttribute() > 0;
                }
                return getAttribute(primaryAttribute) > resourceType.getAttribute(primaryAttribute);
            }
            return false;
        }

        public int getAttribute(ResourceAttribute attribute)
        {
            return mAttributes[(int)attribute];
        }

        /// <summary>
        /// Fishing always returns 1 and Fighting uses the melee range; every other attribute uses
        /// the general range.
        /// </summary>
        public float getRange(ResourceAttribute attribute)
        {
            if (attribute == ResourceAttribute.Fishing)
            {
                return 1f; // allow units to fish in the deepest water
            }
            else if (attribute == ResourceAttribute.Fighting)
            {
                return mState.MeleeRange;
            }
            return mState.Range;
        }

        public float getDecayTime()
        {
            return mState.DecayTime.Value;
        }

        public TimeValue getDecayTimeValue()
        {
            return mState.DecayTime;
        }

        /// <summary>
        /// The fraction used up per use. For example, a tool with a maximum level of 2 has a use
        /// count of 30, so each use decays it by 1/30. Non-tools return 0.
        /// </summary>
        public float getUsageDecay()
        {
            int useCount = getUseCount();
            return useCount == 0 ? 0 : 1f / useCount;
        }

        /// <summary>
        /// Only tools have a use count: ten times the highest level plus ten, which is 10 even at
        /// level 0.
        /// </summary>
        public int getUseCount()
        {
            if (hasAnyFlag(EntityFlags.Tool))
            {
                return getMaxAttribute() * 10 + 10;
            }
            return 0;
        }

        public override GuiLayout getTooltipLayout()
        {
            GuiLayout tooltip = base.getTooltipLayout();

            tooltip.addElements(getAttributesLayout());

            return tooltip;
        }

        /// <summary>
        /// Builds one row for each attribute with a level above 0: a label, one filled icon per
        /// level, then blank icons up to the shown maximum. For example, Warmth at level 1 gives
        /// one filled and one blank icon. A level above the maximum adds no blanks.
        /// </summary>
        public GuiGridLayout getAttributesLayout()
        {
            GuiGridLayout attributesLayout = new GuiGridLayout(1, GuiFlags.None);
            attributesLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

            for (ResourceAttribute attribute = ResourceAttribute.Butchering; attribute < ResourceAttribute.Count; attribute++)
            {
                int attributeLevel = getAttribute(attribute);
                if (attributeLevel > 0)
                {
                    // Calculate the max level that is shown in this table
                    int maxLevel = attribute == ResourceAttribute.Warmth || attribute == ResourceAttribute.Style ? 2 : MaxUsability;

                    GuiGridLayout attributeRow = new GuiGridLayout(10, GuiFlags.None);
                    attributeRow.setMargin(0);

                    string attributeName = Util.camelCaseToLowerCase(attribute.ToString());
                    GuiLabel attributeLabel = new GuiLabel(StringList.get("attribute_" + attributeName), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
                    attributeLabel.setTextColor(GuiSettings.Instance.TextColorDark);
                    attributeLabel.setTooltip(StringList.get("attribute_description_" + attributeName));
                    attributeRow.add(attributeLabel);

                    for (int i = 0; i < attributeLevel; i++)
                    {
                        GuiLabel icon = new GuiLabel(GlobalResources.getIcon(Icon.Usability), GuiElementSize.VerySmall);
                        // Every filled icon carries the bonus tooltip for the full level, not for
                        // its own position.
                        icon.setTooltip(getBonusTooltip(attribute, attributeLevel));
                        GuiModifier colorIcon = new GuiModifier(icon, GuiSettings.Instance.IconColor);
                        attributeRow.add(colorIcon);
                    }
                    for (int i = attributeLevel; i < maxLevel; i++)
                    {
                        attributeRow.add(new GuiImage(GlobalResources.getIcon(Icon.UsabilityBlank), GuiElementSize.VerySmall));
                    }

                    attributesLayout.add(attributeRow);
                }
            }

            return attributesLayout;
        }

        /// <summary>
        /// Falls back to the main model when no crafting prefab was found; the projectile and
        /// storage getters below do the same.
        /// </summary>
        public GameObject getModelCrafting()
        {
            return mModels[(int)ResourceModel.Crafting] != null ? mModels[(int)ResourceModel.Crafting] : mModels[(int)ResourceModel.Main];
        }

        public GameObject getModelProjectile()
        {
            return mModels[(int)ResourceModel.Projectile] != null ? mModels[(int)ResourceModel.Projectile] : mModels[(int)ResourceModel.Main];
        }

        public GameObject getModelStorage()
        {
            return mModels[(int)ResourceModel.Storage] != null ? mModels[(int)ResourceModel.Storage] : mModels[(int)ResourceModel.Main];
        }

        public AnimationType getAttackRangedAnimation()
        {
            return mState.AttackRangedAnimation;
        }

        public AnimationType getAttackMeleeAnimation()
        {
            return mState.AttackMeleeAnimation;
        }

        public float getFuelContent()
        {
            return mState.FuelContent;
        }

        public ProjectileType getProjectileType()
        {
            return mState.ProjectileType;
        }

        public Era getMinTradeEra()
        {
            return mState.MinTradeEra;
        }

        public Era getMaxTradeEra()
        {
            return mState.MaxTradeEra;
        }

        public bool isValidTradeEra(Era era)
        {
            // Both era bounds are inclusive.
            return era >= mState.MinTradeEra && era <= mState.MaxTradeEra;
        }

        public bool isTradeable()
        {
            return !hasAnyFlag(EntityFlags.Untradeable);
        }

        public Color32 getPrimalVisionColor()
        {
            return mState.PrimalVisionColor;
        }

        public override string getHelpGroup()
        {
            // The checks run in a fixed order, so a resource flagged both Food and Tool is grouped
            // as food. If no flag matches, the result is an empty string; getHelpGroupIcon follows
            // the same order and returns null.
            if (hasAnyFlag(EntityFlags.Food | EntityFlags.Drink))
            {
                return "category_food_and_drink";
            }
            else if (hasAnyFlag(EntityFlags.Material))
            {
                return "category_material";
            }
            else if (hasAnyFlag(EntityFlags.Tool))
            {
                return "category_tool";
            }
            else if (hasAnyFlag(EntityFlags.Clothing))
            {
                return "category_clothing";
            }
            return "";
        }

        public override Texture2D getHelpGroupIcon()
        {
            if (hasAnyFlag(EntityFlags.Food | EntityFlags.Drink))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryFoodAndDrink);
            }
            else if (hasAnyFlag(EntityFlags.Material))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryMaterials);
            }
            else if (hasAnyFlag(EntityFlags.Tool))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryTools);
            }
            else if (hasAnyFlag(EntityFlags.Clothing))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryClothing);
            }
            return null;
        }

        public float getSpeedFactor(ResourceAttribute attribute)
        {
            // Level 1 reads entry 0 of the table, so callers need a level of at least 1. The
            // damage getters below index their table the same way.
            return GameplayConstants.AttributeSpeeds[getAttribute(attribute) - 1];
        }

        public string getDefaultLimit()
        {
            return mState.DefaultLimit;
        }

        public override SelectionMode getSelectionMode()
        {
            return SelectionMode.Simple;
        }

        public float getMeleeDamage()
        {
            return GameplayConstants.AttackDamages[getAttribute(ResourceAttribute.Fighting) - 1];
        }

        public float getRangedDamage()
        {
            float baseDamage = GameplayConstants.AttackDamages[getAttribute(ResourceAttribute.Hunting) - 1];
            // The OneShotHunt gameplay flag multiplies ranged damage by 10.
            if (TransientSingleton<SettlementManager>.CurrentInstance.hasAnyGameplayFlag(GameplayFlags.OneShotHunt))
            {
                return baseDamage * 10;
            }
            return baseDamage;
        }

        public SubCategory getSubCategory()
        {
            return mState.SubCategory;
        }

        public static string getSubCategoryName(SubCategory subCategory)
        {
            return StringList.get("sub_category_" + Util.camelCaseToLowerCase(subCategory.ToString()));
        }

        public OutfitColorSet getOutfitColorSet()
        {
            return mState.OutfitColors;
        }

        public SuperEra getOutfitEra()
        {
            return mState.OutfitEra;
        }

        /// <summary>
        /// Speed attributes show their speed factor and Hunting and Fighting show their damage,
        /// both from the tables at index value minus one. Warmth shows 15 minus 7.5 per level in
        /// Celsius, so level 2 gives 0, with the Fahrenheit figure beside it. Style maps value
        /// minus one to a SuperEra, so value 1 names the first era. Any other attribute returns an
        /// empty string.
        /// </summary>
        public static string getBonusTooltip(ResourceAttribute attribute, int value)
        {
            switch (attribute)
            {
                case ResourceAttribute.Butchering:
                case ResourceAttribute.Fishing:
                case ResourceAttribute.Woodcutting:
                case ResourceAttribute.Harvesting:
                case ResourceAttribute.Mining:
                    return StringList.get("attribute_bonus_speed", GameplayConstants.AttributeSpeeds[value - 1].ToString());
                case ResourceAttribute.Hunting:
                case ResourceAttribute.Fighting:
                    return StringList.get("attribute_bonus_damage", GameplayConstants.AttackDamages[value - 1].ToString());
                case ResourceAttribute.Warmth:
                    float celsius = 15f - (float)value * 7.5f;
                    float fahrenheit = MathUtil.celsiusToFarenheight(celsius);
                    return StringList.get("attribute_bonus_temperature", celsius + StringList.get("celsius") + "/" + fahrenheit + StringList.get("fahrenheit"));
                case ResourceAttribute.Style:
                    SuperEra era = (SuperEra)(value - 1);
                    return StringList.get("attribute_bonus_style", StringList.get("super_era_" + Util.camelCaseToLowerCase(era.ToString())));
            }
            return "";
        }

        public Era getForceTraderEra()
        {
            return mState.ForceTraderEra;
        }

        public override bool isAlignedToFloor()
        {
            return true;
        }
    }
}
