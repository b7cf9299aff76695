/*
 * Settings for the detail layer: a chunk size exponent, a snow texture, a grass tint and the
 * prototypes used to place detail models. onValidate lets each prototype refresh its name from its
 * asset.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{	
	[Serializable]
	public class DetailParameters
	{
		[PowerSlider(5, 12, 0)]
		[Tooltip("The base size for the Detail map, the actual size will be 2^Base+1")]
		public int ChunkBaseSize = 8;

		public Texture2D DetailSnowTexture;		
		public Color GrassColorVariation;      // Grass tinting

		public DetailPrototypeParameters[] DetailPrototypes;   // Which detail prototypes are we going to use for models	

		public DetailParameters()
		{
		}		

		public void onValidate()
		{
			foreach( DetailPrototypeParameters prototypeParameters in DetailPrototypes )
			{
				prototypeParameters.onValidate();
			}
		}

		/// <summary>
		/// Uses the same rule as the alphamap, 2 to the power ChunkBaseSize with no sample added,
		/// so exponent 8 gives 256.
		/// </summary>
		public int getChunkSize()
		{
			return MathUtil.intPow(2, ChunkBaseSize);
		}
	}
}
