/*
 * Describes one backdrop layer: a named count of model variations placed at a distance, with
 * onValidate refreshing the name of each variation.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class BackdropLayerParameters
	{
		public String Name;
		public int Count;
		public ModelVariations[] Models;

		[Tooltip("Distance will be TerrainSize * sqrt(2) + distance")]
		public float Distance;

		public BackdropLayerParameters()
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
