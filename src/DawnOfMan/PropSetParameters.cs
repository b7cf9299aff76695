using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class PropSetParameters
	{
		public String Name;
		public String ContextAction;
		public String ProducedResources;
        public string MiningTech;

        public ModelVariations[] Models = null;

		[Range(0.01f, 1.0f)]
		public float Amount = 0.5f;               	// How many props are there for this set

		[Range(5.0f, 100.0f)]
		public float Spread = 10.0f;					  	// How far are they spread around

    	[Tooltip("At which height should we place these props")]
		public FloatRange AltitudeRange = new FloatRange(0, 10);

        [Tooltip("At which slope angles should we place these props")]
        public FloatRange AngleRange = new FloatRange(0, 10);

        [Range(0.0f, 0.9f)]
		public float ScaleVariance = 0.1f;

		/// <summary>
		/// When false, the prop keeps its default upright orientation.
		/// </summary>
		public bool UseTerrainOrientation = true; // True if we want to use the terrain normal for prop orientation as well

		public PropSetParameters()
		{
		}

		public void onValidate()
		{
			// Models defaults to null, so validation throws until the array is assigned.
			foreach (ModelVariations variation in Models)
			{
				variation.onValidate();
			}
		}
	}
}
