/*
 * The static fields are filled once, when the class is first used, by Shader.PropertyToID. Passing
 * these ints to material or global shader setters spares hashing the name string on every call. An
 * id stays the same for a name throughout one run but may differ between runs, so ids should not
 * be saved. A new property is added as another field in the same form.
 */
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Cached ids of the shader properties the game sets, each the name with a leading underscore.
	/// </summary>
	public static class ShaderId
	{
		/// <summary>
		/// Albedo, Data, Normal and Specular each have a matching Transition id further down.
		/// </summary>
		public static readonly int Albedo = Shader.PropertyToID("_Albedo");
		public static readonly int AlbedoTransition = Shader.PropertyToID("_AlbedoTransition");
		public static readonly int BackgroundTex = Shader.PropertyToID("_BackgroundTex");
		/// <summary>
		/// Inside this class the field name Color hides UnityEngine.Color, so any colour value
		/// written here needs the full type name.
		/// </summary>
		public static readonly int Color = Shader.PropertyToID("_Color");
		public static readonly int CullDistance = Shader.PropertyToID("_CullDistance");
		public static readonly int Data = Shader.PropertyToID("_Data");
		public static readonly int DataTransition = Shader.PropertyToID("_DataTransition");
		public static readonly int Normal = Shader.PropertyToID("_Normal");
		public static readonly int NormalTransition = Shader.PropertyToID("_NormalTransition");
		public static readonly int PrimalVisionMode = Shader.PropertyToID("_PrimalVisionMode");
		public static readonly int Scale = Shader.PropertyToID("_Scale");
		public static readonly int SecondaryColor = Shader.PropertyToID("_SecondaryColor");
		public static readonly int SelectionOutlineColor = Shader.PropertyToID("_SelectionOutlineColor");
		public static readonly int SelectionOutlineWidth = Shader.PropertyToID("_SelectionOutlineWidth");
		public static readonly int Specular = Shader.PropertyToID("_Specular");
		public static readonly int SpecularTransition = Shader.PropertyToID("_SpecularTransition");
		public static readonly int SunReflectionFactor = Shader.PropertyToID("_SunReflectionFactor");
		public static readonly int Tint = Shader.PropertyToID("_Tint");
		public static readonly int TintColor1 = Shader.PropertyToID("_TintColor1");
		public static readonly int TintColor2 = Shader.PropertyToID("_TintColor2");
		public static readonly int TintColor3 = Shader.PropertyToID("_TintColor3");
		public static readonly int TintColor4 = Shader.PropertyToID("_TintColor4");
		public static readonly int Transition = Shader.PropertyToID("_Transition");
	}
}
