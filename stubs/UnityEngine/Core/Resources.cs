// Stand-in for UnityEngine's Resources: loads text assets from the Resources folder beside the build output.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] mTextExtensions = { ".xml", ".txt", ".bytes" };
		static readonly Dictionary<string, TextAsset> mTextAssets = new Dictionary<string, TextAsset>();

		// The path has no extension and may contain dots ("Scenarios/a.scn" is the file a.scn.xml).
		// Only TextAssets exist for now: anything else, prefabs included, answers null.
		public static T Load<T>(string path) where T : Object => Load(path) as T;

		public static Object Load(string path)
		{
			if (!mTextAssets.TryGetValue(path, out TextAsset asset))
			{
				foreach (string extension in mTextExtensions)
				{
					string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
					if (File.Exists(file))
					{
						asset = new TextAsset(File.ReadAllBytes(file));
						asset.name = Path.GetFileName(path);
						break;
					}
				}
				mTextAssets[path] = asset;
			}
			return asset;
		}

		// A named holder of the requested type (the built-in font).
		public static Object GetBuiltinResource(Type type, string path)
		{
			Object resource = (Object)Activator.CreateInstance(type, true);
			resource.name = Path.GetFileNameWithoutExtension(path);
			return resource;
		}
	}
}
