// Stand-in for UnityEngine's Resources: loads the Resources folder beside the build output. Text files
// are TextAssets, .prefab files are prefabs (see Prefab.cs), and the art that the game has no files
// for is a blank placeholder, made for each path that Resources/placeholders.txt names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] mTextExtensions = { ".xml", ".txt", ".bytes" };
		const string PrefabExtension = ".prefab";
		const string PlaceholderList = "placeholders.txt";

		// One asset per path, as in Unity: loading a path twice gives the same object.
		static readonly Dictionary<string, Object> mAssets = new Dictionary<string, Object>();
		static Dictionary<string, string> mPlaceholders;

		static string root => Path.Combine(AppContext.BaseDirectory, "Resources");

		// The path has no extension and may contain dots ("Scenarios/a.scn" is the file a.scn.xml).
		// An asset of another type than the one asked for answers null, as in Unity.
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type type)
		{
			if (!mAssets.TryGetValue(path, out Object asset))
			{
				asset = find(path);
				mAssets[path] = asset;
			}
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		static Object find(string path)
		{
			string file = Path.Combine(root, path);
			foreach (string extension in mTextExtensions)
			{
				if (File.Exists(file + extension))
					return named(new TextAsset(File.ReadAllBytes(file + extension)), path);
			}
			if (File.Exists(file + PrefabExtension))
				return Prefab.read(file + PrefabExtension);
			return placeholders().TryGetValue(path, out string kind) ? named(createPlaceholder(kind), path) : null;
		}

		static Object named(Object asset, string path)
		{
			asset.name = Path.GetFileName(path);
			return asset;
		}

		// Each line is "kind path"; # starts a comment.
		static Dictionary<string, string> placeholders()
		{
			if (mPlaceholders == null)
			{
				mPlaceholders = new Dictionary<string, string>();
				string file = Path.Combine(root, PlaceholderList);
				foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
				{
					string[] parts = line.Split('#')[0].Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 2)
						mPlaceholders[parts[1].Trim()] = parts[0];
				}
			}
			return mPlaceholders;
		}

		// Blank art: a 64x64 texture, a material, a mesh, a model with what the game asks of one (a renderer
		// with a blank material, a mesh filter and an animation), particles, clips and sounds.
		static Object createPlaceholder(string kind)
		{
			switch (kind)
			{
				case "texture": return new Texture2D(64, 64, TextureFormat.RGBA32, false);
				case "cubemap": return new Cubemap(64, TextureFormat.RGBA32, false);
				case "material": return new Material(Shader.Find("Standard"));
				case "mesh": return box();
				// Clips and sounds last a second, so that what is timed by them takes time.
				case "clip": return new AnimationClip { length = 1f };
				case "sound": return new AudioClip { length = 1f };
				case "snapshot": return new Audio.AudioMixerSnapshot();
				case "billboard": return new BillboardAsset { material = new Material(Shader.Find("Standard")) };
				case "model":
					GameObject model = new GameObject();
					model.makeAsset();
					model.AddComponent<MeshFilter>().sharedMesh = box();
					model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
					model.AddComponent<Animation>();
					return model;
				case "particles":
					GameObject particles = new GameObject();
					particles.makeAsset();
					particles.AddComponent<ParticleSystem>();
					return particles;
				default: throw new InvalidDataException("Unknown placeholder kind '" + kind + "' in " + PlaceholderList);
			}
		}

		// A placeholder mesh is a one-metre box standing on its origin: the game sizes what it walks to,
		// clicks and places by its models' bounds. Like an imported model's, it has normals (out from its middle).
		static Mesh box()
		{
			Mesh mesh = new Mesh();
			Vector3[] corners = new Vector3[8], normals = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				corners[i] = new Vector3((i & 1) - 0.5f, (i >> 1) & 1, ((i >> 2) & 1) - 0.5f);
				normals[i] = (corners[i] - new Vector3(0f, 0.5f, 0f)).normalized;
			}
			mesh.vertices = corners;
			mesh.normals = normals;
			mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
			return mesh;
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
