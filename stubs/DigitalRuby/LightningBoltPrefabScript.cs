// Stand-in for DigitalRuby.ThunderAndLightning's LightningBoltPrefabScript: holds its end points and draws no bolt.
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
	public class LightningBoltPrefabScript : MonoBehaviour
	{
		public GameObject Source;
		public GameObject Destination;
	}
}
