// Stand-ins for UnityEngine's QualitySettings, SystemInfo, Graphics, GL and ScreenCapture: settings held, drawing does nothing.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int mLevel;
		public static int vSyncCount { get; set; } = 1;
		public static int GetQualityLevel() => mLevel;
		public static void SetQualityLevel(int index) { mLevel = index; }
	}

	// A machine without a graphics card to report on: modest fixed figures.
	public static class SystemInfo
	{
		public static int systemMemorySize => 8192;
		public static int graphicsMemorySize => 1024;
		public static int graphicsShaderLevel => 50;
		public static string graphicsDeviceVendor => "None";
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class GL
	{
		public const int LINES = 1;
		public const int TRIANGLE_STRIP = 5;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord(Vector3 v) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	// Nothing is drawn, so the screen captured is a blank image of its size (times superSize).
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename, int superSize)
		{
			Texture2D screen = new Texture2D(Screen.width * superSize, Screen.height * superSize, TextureFormat.RGB24, false);
			System.IO.File.WriteAllBytes(filename, screen.EncodeToPNG());
		}
	}
}
