using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class DetailPrototypeParameters
	{
		[HideInInspector] 
		public String Name;
		public UnityEngine.Object Asset;		

		/// <summary>
		/// A float Range on an int field; the inspector shows a slider from 1 to 10.
		/// </summary>
		[Range(1.0f, 10.0f)] 
		public int		 MaxDensity = 5;
		public bool	 	 Billboard = false;        

		[Header("Size")]
		public FloatRange WidthRange = new FloatRange(0.75f, 1.5f);				// How wide is the grass patch (min-max)
		public FloatRange HeightRange = new FloatRange(1.0f, 2.0f);				// How tall is the grass patch (min-max)

        [Header("Distrubution")]
		public float  ClumpDistance = 50.0f;			
		public FloatRange ClumpRange = new FloatRange(0, 1);		// Clump this detail only in certain areas
		public FloatRange AltitudeRange = new FloatRange(0, 10.0f);			// The altitude range at which this terrain feature can generate
		public FloatRange HumidityRange = new FloatRange(0, 0.5f);			// The humidity range at which this terrain feature can generate
		public FloatRange GradientRange = new FloatRange(0, 10.0f);			// The gradient range at which this terrain feature can generate

        [Header("Gameplay")]
        public bool Edible = false;
        /// <summary>
        /// Defaults to an empty string rather than null, so string operations on it do not need a
        /// null check.
        /// </summary>
        public string ProducedResources = "";

        public DetailPrototypeParameters()
		{
		}

        public void onValidate()
        {
            // Named after the asset, so the name changes when the asset is swapped.
            Name = EditorUtil.getCleanName(Asset);
        }
	}
}
