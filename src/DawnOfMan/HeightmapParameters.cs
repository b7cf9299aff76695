using System;
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class HeightmapParameters
	{
		[PowerSlider(5, 12, 1)]
		[Tooltip("The base size for the Heightmap, the actual size will be 2^Base+1")]
		public int ChunkBaseSize = 8;

		[Range(0.0f, 1.0f)]
		[Tooltip("This controls how high mountains are going to be at various frequencies. In meters.")]
		public float[] NoiseAmplitudes = null;                    

		public HeightmapAlgorithm Algorithm;                        // How are we generating heightmaps? Diamond square or perlin?
		/// <summary>
		/// Defaults give SquashFactor 10 and SquashOffset 2.
		/// </summary>
		[Tooltip("This will make lower heights flatter")]
		public bool SquashHeights;                                  // Does the heightmap get an exponent applied to make the deeper regions more flat?
		public float SquashFactor;                                  // Factor to multiply by when heightmap values are raised to an exponent.
		public float SquashOffset;                                  // Power when heightmap values are raised to an exponent.
        public float DistanceHeightOffset;
		public bool Smooth;                                         // At the end are we going to smoothen the heightmap?

		public HeightmapParameters()
		{                         
		}		

		public void setDefault()
		{
			ChunkBaseSize = 8;									
            // Holds one amplitude per noise octave; the entries stay zero until
            // TerrainParameters.setDefaults fills them in.
            NoiseAmplitudes = new float[TerrainParameters.NoiseAmplitudeCount];

            Algorithm = HeightmapAlgorithm.DiamondSquare;
			SquashHeights = true;
			SquashFactor = 10.0f;
			SquashOffset = 2.0f;
			Smooth = true;
            DistanceHeightOffset = 0.0f;
		}

		public int getChunkSize()
		{
			// Base 8 gives 2^8 + 1 = 257 samples per side, the extra sample being the edge shared
			// with the neighbouring chunk.
			return MathUtil.intPow(2, ChunkBaseSize) + 1;
		}
	}
}
