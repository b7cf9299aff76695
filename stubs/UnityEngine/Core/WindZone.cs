// Stand-in for UnityEngine's WindZone: wind settings for trees and grass; values are only held.
namespace UnityEngine
{
	public sealed class WindZone : Component
	{
		public float windMain { get; set; }
		public float windTurbulence { get; set; }
		public float radius { get; set; }
	}
}
