/*
 * Describes one deposit type: its produced resources, required tech, a texture, normal and
 * exhausted model sets, and an abundance from 0 to 1. onValidate renames only the Models
 * variations, not ExhaustedModels.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class DepositPrototypeParameters
	{
		public String Name;
		public String ProducedResources;
        public String MiningTech;
        public Texture2D PrimalVisionTexture = null;

        public ModelVariations[] Models = null;
        public ModelVariations[] ExhaustedModels = null;

		[Range(0.0f, 1.0f)]
		public float Abundance = 0.0f;

		public DepositPrototypeParameters()
		{
		}

		public void onValidate()
		{
			foreach (ModelVariations variation in Models)
			{
				variation.onValidate();
			}
		}
	}
}
