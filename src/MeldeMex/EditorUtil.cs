namespace MeldeMex
{
	/// <summary>
	/// Asset names and paths. Without Unity's editor asset database an asset's path is taken to be
	/// its name.
	/// </summary>
	public static class EditorUtil
	{
		public static string getCleanName(UnityEngine.Object asset)
		{
			return asset.name;
		}

		public static string getAssetPath(UnityEngine.Object asset)
		{
			return asset.name;
		}
	}
}
