// Stand-ins for the Standard Assets image effects (UnityStandardAssets.ImageEffects) on the camera: they hold their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class GlobalFog : MonoBehaviour
	{
		public float height = 1.0f;
		// A float in the game's copy of this effect (not the stock bool).
		public float excludeFarPixels;
	}

	public class Antialiasing : MonoBehaviour { }

	public class BloomAndFlares : MonoBehaviour { }
}
