using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Expands the placeholders of localised texts. Markup turns "(b)" and "(/b)" into bold tags.
	/// Controls turns "(camera_move)", "(camera_rotate)" and "(GameActionName)", e.g. "(Pause)",
	/// into the current keys, highlighted.
	/// </summary>
	public static class StringReplacer
	{
		public static string replace(string text, ReplacementFlags flags = ReplacementFlags.All)
		{
			if ((flags & ReplacementFlags.Markup) != 0)
			{
				text = text.Replace("(b)", "<b>").Replace("(/b)", "</b>");
			}

			if ((flags & ReplacementFlags.Controls) != 0)
			{
				Settings settings = Singleton<Settings>.Instance;
				text = text.Replace("(camera_move)", GameUtil.highlightText(settings.getCameraMoveString()));
				text = text.Replace("(camera_rotate)", GameUtil.highlightText(settings.getCameraRotateString()));
				for (int i = 0; i < (int)GameAction.Count; i++)
				{
					GameAction gameAction = (GameAction)i;
					text = text.Replace("(" + gameAction + ")", GameUtil.highlightText(settings.getBindingString(gameAction)));
				}
			}
			return text;
		}
	}
}
