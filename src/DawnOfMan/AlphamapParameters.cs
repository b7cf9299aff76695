/*
 * Inspector-editable settings for the alphamap chunk, holding a size exponent plus slope and
 * height thresholds that each have a transition width. The serialized fields start with zero
 * thresholds, and setDefault replaces them with tuned values. getChunkSize derives the side length
 * from the exponent.
 */
using System;
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{	
	[Serializable]
	public class AlphamapParameters
	{
		[PowerSlider(5, 12, 0)]
		[Tooltip("The base size for the Alphamap chunk, the actual size will be 2^Base+1")]
		public int ChunkBaseSize = 8;

		[Range(0.0f, 5.0f)]
		[Tooltip("Above this gradient, we start using the texture")]
		public float SlopeTextureMinGradient = 0.0f;

		[Range(0.0f, 5.0f)]
		[Tooltip("How quickly we transition to the full on texture")]
		public float SlopeTextureTransition = 0.0f;

		[Range(0.0f, 20.0f)]
		[Tooltip("Above this height, we start using the texture")]
		public float HighTextureHeight = 0.0f;

		[Range(0.0f, 20.0f)]
		[Tooltip("How quickly we transition to the full on texture")]
		public float HighTextureTransition = 0.0f;

		public AlphamapParameters()
		{
		}

		public void setDefault()
		{			
			ChunkBaseSize = 8;
			SlopeTextureMinGradient = 0.1f;
			SlopeTextureTransition = 0.8f;
			HighTextureHeight = 12.0f;
			HighTextureTransition = 3.0f;
		}

		/// <summary>
		/// Returns MathUtil.intPow(2, ChunkBaseSize) with nothing added, so the default exponent 8
		/// gives a side length of 256.
		/// </summary>
		public int getChunkSize()
		{
			return MathUtil.intPow(2, ChunkBaseSize);
		}
	}
}
