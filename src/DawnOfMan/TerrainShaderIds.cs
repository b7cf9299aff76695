/*
 * Caches the integer IDs of shader property names once, when the static class is first used, so
 * callers can set these properties by ID without hashing a string on each call. The cached names
 * cover sky, horizon gradient, sky cube, geometry color, wind and detail distance.
 */
using UnityEngine;

namespace DawnOfMan
{
	public static class TerrainShaderIds
	{
		public static readonly int SkyColor = Shader.PropertyToID("_SkyColor");

		public static readonly int HorizonColor = Shader.PropertyToID("_HorizonColor");
		public static readonly int GradientFactor = Shader.PropertyToID("_GradientFactor");
		public static readonly int GradientOffset = Shader.PropertyToID("_GradientOffset");

		public static readonly int SkyCube = Shader.PropertyToID("_SkyCube");
		public static readonly int GeometryColor = Shader.PropertyToID("_GeometryColor");

		public static readonly int WindStrength = Shader.PropertyToID("_WindStrength");

		public static readonly int DetailDistance = Shader.PropertyToID("_DetailDistance");
	}
}
