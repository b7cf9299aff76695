using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// This class defines U-Dawn's advanced quality settings for terrain details, terrain surface, bloom and HDR
	[Serializable]
	public class ExtraQualitySettings
	{
		public string Name;
		// the distance return zero for cross quads detail objects
		[Range(50, 500)]
		public float DetailDistance = 100;
		[Range(0, 1)]
		public float DetailDensity = 0.5f;
		[Range(0.5f, 2)]
		public float LayerDistanceFactor = 1.0f;
		// turns on always post-processing and bloom effect
		public bool Bloom = false;
		// turns on always HDR on post-processing
		public bool Hdr = false;
	}

	/// <summary>
	/// Holds one ExtraQualitySettings entry per Unity quality level, loaded lazily from a Resources
	/// prefab.
	/// </summary>
	public class ExtraQualitySettingsBehaviour : MonoBehaviour
	{
		public ExtraQualitySettings[] Settings;

		static ExtraQualitySettingsBehaviour mInstance;

		public static ExtraQualitySettingsBehaviour Instance
		{
			get
			{
				if(mInstance == null)
				{
					mInstance = ResourceUtil.load<GameObject>("Main/Quality/ExtraQualitySettings").GetComponent<ExtraQualitySettingsBehaviour>();
				}
				
				return mInstance;
			}
		}

		public ExtraQualitySettings getCurrent()
		{
			// Indexes by the current quality level, so the array must have an entry for every
			// level defined in QualitySettings.
			return Settings[QualitySettings.GetQualityLevel()];
		}
		
	}
}
