// Stand-ins for UnityEngine's Shader, Material and MaterialPropertyBlock: a material is a property bag keyed by Shader.PropertyToID.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> mIds = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> mShaders = new Dictionary<string, Shader>();

		public static int PropertyToID(string name)
		{
			if (!mIds.TryGetValue(name, out int id))
				mIds[name] = id = mIds.Count + 1;
			return id;
		}

		/// <summary>
		/// Unlike Unity's Shader.Find, which gives null for a name it can't find, any name makes
		/// and keeps a shader here.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!mShaders.TryGetValue(name, out Shader shader))
				mShaders[name] = shader = new Shader { name = name };
			return shader;
		}

		public static void SetGlobalFloat(int nameID, float value) { }
		public static void SetGlobalColor(int nameID, Color value) { }
		public static void SetGlobalVector(int nameID, Vector4 value) { }
		public static void SetGlobalTexture(int nameID, Texture value) { }
	}

	public class Material : Object
	{
		static readonly int mColorId = Shader.PropertyToID("_Color"), mMainTexId = Shader.PropertyToID("_MainTex");
		Dictionary<int, object> mProperties = new Dictionary<int, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { name = source.name; shader = source.shader; mProperties = new Dictionary<int, object>(source.mProperties); }

		public Shader shader { get; set; }
		public Color color { set => SetColor(mColorId, value); }
		public Texture mainTexture { get => GetTexture(mMainTexId); set => SetTexture(mMainTexId, value); }

		/// <summary>
		/// True only after a value was set on this material, whereas Unity asks whether its shader
		/// declares the property.
		/// </summary>
		public bool HasProperty(int nameID) => mProperties.ContainsKey(nameID);
		public void SetFloat(int nameID, float value) { mProperties[nameID] = value; }
		public void SetColor(int nameID, Color value) { mProperties[nameID] = value; }
		public void SetTexture(int nameID, Texture value) { mProperties[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public Color GetColor(int nameID) => mProperties.TryGetValue(nameID, out object value) && value is Color c ? c : default;
		public Texture GetTexture(int nameID) => mProperties.TryGetValue(nameID, out object value) ? value as Texture : null;
		public bool SetPass(int pass) => true;

		internal override Object memberwiseCopy()
		{
			Material copy = (Material)base.memberwiseCopy();
			copy.mProperties = new Dictionary<int, object>(mProperties);
			return copy;
		}
	}

	public class MaterialPropertyBlock
	{
		public void SetFloat(int nameID, float value) { }
		public void SetColor(int nameID, Color value) { }
		public void SetTexture(int nameID, Texture value) { }
	}
}
