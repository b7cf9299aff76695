/*
 * Crafting recipe read from a definition file: inputs, outputs, costs, crafting time and whether
 * labor is needed. After deserializing, load fills in the icon and name from the first output
 * entry's type when the file or string table supplies none. The tooltip reuses the first output's
 * tooltip, adds its short description and appends a row showing the inputs, an arrow and the
 * outputs.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class Recipe : EntityType
    {
        private State mState = new State();

        private class State
        {
            public EntityAmounts Inputs;
            public EntityAmounts Outputs;
            public EntityAmounts Costs;
            public TimeValue CraftingTime;
            public bool LaborRequired = false;

            public State()
            {
                // The 20 second crafting time is used when the file gives none; the entry lists
                // stay null until deserialization fills them.
                CraftingTime = new TimeValue(20, TimeUnit.Seconds);
                Inputs = null;
                Outputs = null;
                Costs = null;
            }
        }

        public Recipe()
        {
        }

        public override void load(string path)
        {
            base.load(path);

            // Opens its own Deserializer and closes it after reading.
            Deserializer deserializer = new Deserializer(path);
            deserializer.deserialize(mState);
            deserializer.close();

            if (mIcon == null)
            {
                mIcon = mState.Outputs.getEntry(0).getEntityType().getIcon();
            }
            // The name falls back to the first output's name only when the string table has no
            // "recipe_" key for the camel-case id.
            if (!StringList.exists("recipe_" + Util.lowerCaseToCamelCase(mId)))
            {
                mName = mState.Outputs.getEntry(0).getEntityType().getName();
            }
        }

        /// <summary>
        /// Sums the amounts of all input entries. For example, 2 of one resource and 3 of another
        /// give 5.
        /// </summary>
        public int countInputs()
        {
            int inputs = 0;
            for (int i = 0; i < mState.Inputs.getEntryCount(); i++)
            {
                inputs += mState.Inputs.getEntry(i).getAmount();
            }
            return inputs;
        }

        public EntityAmounts getInputs()
        {
            return mState.Inputs;
        }

        public EntityAmounts getOutputs()
        {
            return mState.Outputs;
        }

        public float getCraftingTime()
        {
            return mState.CraftingTime.Value;
        }

        public bool isLaborRequired()
        {
            return mState.LaborRequired;
        }

        /// <summary>
        /// Matches on the resource type of each input entry and stops at the first match.
        /// </summary>
        public bool isInput(ResourceType resourceType)
        {
            for (int i = 0; i < mState.Inputs.getEntryCount(); i++)
            {
                if (mState.Inputs.getEntry(i).getResourceType() == resourceType)
                {
                    return true;
                }
            }
            return false;
        }

        public override GuiLayout getTooltipLayout()
        {
            GuiLayout tooltip = mState.Outputs.getEntry(0).getEntityType().getTooltipLayout();

            float contentWidth = GuiConstants.getAdjustedSize(320);
            GuiLabel descriptionLabel = new GuiLabel(mState.Outputs.getEntry(0).getEntityType().getShortDescription(), GuiElementSize.Small, GuiFlags.AutoHeight, contentWidth);
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            // The description is inserted at index 1 and a spacer at index 2, right after the
            // first element of the output's tooltip and before the rest.
            tooltip.insert(1, descriptionLabel);
            tooltip.insert(2, new GuiSpacing(1, 1));

            // Three columns hold the inputs, an arrow icon and the outputs, in that order.
            GuiGridLayout grid = new GuiGridLayout(3, GuiFlags.Background);
            grid.setOuterMargin(GuiConstants.getMargin() * 0.5f);
            float costPadding = GuiConstants.getMargin() * 0;
            grid.add(new GuiCostsLabel(mState.Inputs, costPadding, true));
            grid.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Arrow), GuiElementSize.Small), GuiSettings.Instance.ButtonIconColor));
            grid.add(new GuiCostsLabel(mState.Outputs, costPadding, true));
            tooltip.add(grid);

            return tooltip;
        }

        /// <summary>
        /// The larger of the input and output totals. For example, 4 inputs and 2 outputs need
        /// space 4.
        /// </summary>
        public int calculateRequiredSpace()
        {
            return Mathf.Max(mState.Inputs.calculateTotalCount(), mState.Outputs.calculateTotalCount());
        }
    }
}
