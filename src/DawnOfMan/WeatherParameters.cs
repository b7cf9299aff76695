/*
 * Serializable list of weather conditions, each naming an effect prefab, a sky index, fog and
 * light settings and a snow flag, with its multipliers defaulting to 1.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class WeatherCondition
	{
		public string Name;
        public GameObject EffectPrefab = null;

        public int SkyIndex;
        public bool OverrideFogColor;

        public float LightMultiplier = 1.0f;
        public float SunReflectionFactor = 1.0f;

        public float FogMultiplier = 1.0f;
        public bool Snowy = false;
	}

	[Serializable]
	public class WeatherParameters
	{
		public WeatherCondition[] WeatherConditions;
	}
}
