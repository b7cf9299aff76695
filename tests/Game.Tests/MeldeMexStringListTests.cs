using System;
using System.IO;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// StringList reads its table through Resources like the game's own language files; the test
	// writes a small table beside the test build.
	public class MeldeMexStringListTests
	{
		private const string Table =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
			"<string_list>\n" +
			"\t<strings>\n" +
			"\t\t<back value=\"Back\"/>\n" +
			"\t\t<era_tech value=\"{0} technology\"/>\n" +
			"\t\t<wall_text value=\"Press &lt;color=#{1}&gt;{0}&lt;/color&gt;\"/>\n" +
			"\t\t<hint_0 value=\"First\"/>\n" +
			"\t\t<hint_1 value=\"Second\"/>\n" +
			"\t\t<hint_3 value=\"After a gap\"/>\n" +
			"\t</strings>\n" +
			"</string_list>\n";

		[Fact]
		public void LooksUpFormatsAndCountsTheLoadedLanguage()
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Strings");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "meldemex_test.xml"), Table);

			StringList.loadLanguage("meldemex_test");

			Assert.Equal("Back", StringList.get("back"));
			Assert.Equal("Stone technology", StringList.get("era_tech", "Stone"));
			Assert.Equal("Press <color=#FFDDAFFF>Z</color>", StringList.get("wall_text", "Z", new Color32(0xFF, 0xDD, 0xAF, 0xFF)));
			Assert.True(StringList.exists("hint_3"));
			Assert.False(StringList.exists("missing_key"));
			// A key without text shows as itself.
			Assert.Equal("missing_key", StringList.get("missing_key"));
			// Counting stops at the first gap.
			Assert.Equal(2, StringList.getStringCount("hint"));
		}
	}
}
