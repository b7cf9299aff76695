/*
 * Defines the terrain extent as the size in meters of one chunk and the number of chunks along
 * each horizontal side.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class MainParameters
	{
		[Tooltip("How big in meters the terrain is going to be")]
		public Vector3 ChunkSize;

		[Range(1, 8)]
		[Tooltip("How many map objects are we going to split the terrain into")]
		public int Chunks = 2;

		public MainParameters()
		{
		}

		public void setDefault()
		{
			Chunks = 2;
			ChunkSize = new Vector3(512, 256, 512);
		}

		/// <summary>
		/// Multiplies width and depth by Chunks but keeps the height, so the defaults of
		/// 512x256x512 with 2 chunks give 1024x256x1024.
		/// </summary>
		public Vector3 getTerrainSize()
		{
			return new Vector3(ChunkSize.x * Chunks, ChunkSize.y, ChunkSize.z * Chunks);
		}
	}
}
