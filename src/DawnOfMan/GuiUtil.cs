using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Builds the menu buttons, titles and entity labels that look the same in every panel.
	/// </summary>
	public static class GuiUtil
	{
		public static GuiButton createMenuButton(string text, VoidCallback callback, GuiFlags flags = GuiFlags.None,
			GuiElementSize size = GuiElementSize.Medium)
		{
			GuiButton button = new GuiButton(text, size, callback, 0.0f, flags);
			button.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
			button.setTextColor(GuiSettings.Instance.ButtonTextColor);
			button.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
			return button;
		}

		/// <summary>
		/// Styled like the title screen's main options.
		/// </summary>
		public static GuiElement createLargeMenuButton(string text, VoidCallback callback)
		{
			GuiButton button = createMenuButton(text, callback, GuiFlags.CenterHorizontally, GuiElementSize.Large);
			button.setSkinFont(SkinFont.Normal);
			return button;
		}

		public static GuiButton createBackButton(VoidCallback callback)
		{
			return createMenuButton(StringList.get("back"), callback, GuiFlags.CancelSound);
		}

		public static GuiLabel createMenuTitle(string text, GuiFlags flags = GuiFlags.None)
		{
			GuiLabel label = new GuiLabel(text, GuiElementSize.Large, flags);
			label.setSkinFont(SkinFont.Title);
			label.setTextColor(GuiSettings.Instance.TextColorTitles);
			return label;
		}

		public static GuiElement createMenuSubtitle(string text, GuiFlags flags = GuiFlags.None)
		{
			GuiLabel label = new GuiLabel(text, GuiElementSize.Medium, flags);
			label.setTextColor(GuiSettings.Instance.TextColorTitles);
			return label;
		}

		/// <summary>
		/// The entity's icon and name, the heading of its tooltips.
		/// </summary>
		public static GuiElement createEntityLabel(EntityType entityType)
		{
			GuiLabel label = new GuiLabel(entityType.getIcon(), entityType.getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
			label.setTextColor(GuiSettings.Instance.TextColor);
			return label;
		}

		/// <summary>
		/// Shown as available while the settlement has at least one entity of the type.
		/// </summary>
		public static GuiElement createRequirementLabel(EntityType entityType)
		{
			return createRequirementLabel(entityType.getIcon(), entityType.getName(),
				TransientSingleton<EntityManager>.CurrentInstance.anyOfEntityType(entityType));
		}

		/// <summary>
		/// Unavailable requirements are drawn in the dark text colour.
		/// </summary>
		public static GuiElement createRequirementLabel(Texture2D icon, string text, bool available = true)
		{
			GuiLabel label = new GuiLabel(icon, text, GuiElementSize.Small, GuiFlags.AutoSize);
			label.setTextColor(available ? GuiSettings.Instance.TextColor : GuiSettings.Instance.TextColorDark);
			return label;
		}

		public static GuiElement createRequirementLabel(string text)
		{
			GuiLabel label = new GuiLabel(text, GuiElementSize.Small, GuiFlags.AutoSize);
			label.setTextColor(GuiSettings.Instance.TextColor);
			return label;
		}
	}
}
