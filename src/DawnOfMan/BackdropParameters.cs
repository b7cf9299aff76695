/*
 * Groups the backdrop layers with a scale range that defaults to 600 to 1000, and forwards
 * onValidate to every layer in order.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class BackdropParameters
	{
		public BackdropLayerParameters[] Layers;
		public FloatRange ScaleRange = new FloatRange(600, 1000);		// Stretch the skybox models by this much

		public BackdropParameters()
		{
		}

		public void onValidate()
		{
			foreach(BackdropLayerParameters layer in Layers)
			{
				layer.onValidate();
			}
		}
	}
}
