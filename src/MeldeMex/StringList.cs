using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// The text of the current language, read from Resources/Strings/&lt;code&gt;.xml: one element
	/// per key inside &lt;strings&gt;, holding the text in its value attribute. Arguments fill
	/// {0}, {1}, ... and colours are written as hex (RRGGBBAA) for rich-text tags.
	/// </summary>
	public static class StringList
	{
		private const string FolderPath = "Strings/";

		private static Dictionary<string, string> mStrings = new Dictionary<string, string>();

		private class Table
		{
			public Dictionary<string, string> Strings;
		}

		public static void loadLanguage(string language)
		{
			Table table = new Table();
			Deserializer.deserializePath(FolderPath + language, table);
			mStrings = table.Strings != null ? table.Strings : new Dictionary<string, string>();
		}

		/// <summary>
		/// A key with no text gives the key itself, so missing text shows which key it is.
		/// </summary>
		public static string get(string id, params object[] args)
		{
			string text;
			if (!mStrings.TryGetValue(id, out text))
			{
				return id;
			}

			if (args.Length == 0)
			{
				return text;
			}

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is Color32)
				{
					Color32 color = (Color32)args[i];
					args[i] = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
				}
			}

			return string.Format(text, args);
		}

		public static bool exists(string id)
		{
			return mStrings.ContainsKey(id);
		}

		/// <summary>
		/// How many keys prefix_0, prefix_1, ... exist without a gap.
		/// </summary>
		public static int getStringCount(string prefix)
		{
			int count = 0;
			while (exists(prefix + "_" + count))
			{
				count++;
			}

			return count;
		}
	}
}
