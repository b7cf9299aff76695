// Stand-in for UnityEngine's Application: answers as the Unity 2017.3.1 player it stands in for.
using System.Globalization;

namespace UnityEngine
{
	public static class Application
	{
		public static string unityVersion => "2017.3.1f1";
		// Names the save folder under Documents (see Util.getFilesFolder).
		public static string productName => "Game";
		public static bool isEditor => false;
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es" ? SystemLanguage.Spanish : SystemLanguage.English;
		// The host ends the program at the end of the frame in which the game asked to quit.
		public static bool quitRequested { get; private set; }
		public static void Quit() { quitRequested = true; }
	}
}
