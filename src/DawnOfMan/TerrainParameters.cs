/*
 * Root of all terrain generation settings, with one sub-object per aspect created by field
 * initializers so that none starts null. Construction applies defaults to the main, heightmap,
 * alphamap and tree sections. onValidate fans out to the sections that hold named children. The
 * size getters combine per-chunk exponents with Main.Chunks to give whole-terrain map resolutions.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class TerrainParameters
	{
		public String FilePath = "Assets/Custom/Resources/Terrain/terrain.xml";

		public MainParameters Main = new MainParameters();
		public HeightmapParameters Heightmap = new HeightmapParameters();
		public AlphamapParameters Alphamap = new AlphamapParameters();
		public TreeParameters Trees = new TreeParameters();
        public DetailParameters Details = new DetailParameters();
        public PropParameters Props = new PropParameters();
        public BackdropParameters Backdrops = new BackdropParameters();
        public DepositParameters Deposits = new DepositParameters();
        public SkyParameters Sky = new SkyParameters();
        public VisualParameters VisualParameters = new VisualParameters();
        public WeatherParameters Weather = new WeatherParameters();

        private GameObject[] mPrefabs;

		/// <summary>
		/// This value is static and shared by all instances; setDefaults and updateAmplitudes size
		/// the amplitude array from it.
		/// </summary>
		public static int NoiseAmplitudeCount = 10;

		public TerrainParameters()
		{
			// Field initializers have already run, so the new HeightmapParameters still holds a
			// null NoiseAmplitudes and this branch runs on every construction.
			if (Heightmap.NoiseAmplitudes == null)
			{
				setDefaults();
			}
		}

		public void setDefaults()
		{
            Main.setDefault();
            Heightmap.setDefault();
            Alphamap.setDefault();
            Trees.setDefaults();

			// Array.Resize keeps the existing values and pads or truncates the array to
			// NoiseAmplitudeCount.
			updateAmplitudes();
			float amplitude = 0.5f;				// A good value to start from is this
			// Each octave gets half the previous amplitude: 0.5, 0.25, 0.125, down to about
			// 0.00098 for the tenth entry.
			for (int i = 0; i < Heightmap.NoiseAmplitudes.Length; ++i)
			{
				Heightmap.NoiseAmplitudes[i] = amplitude;
				amplitude *= 0.5f;
			}         
		}

		public void onValidate()
		{
			Trees.onValidate();
            VisualParameters.onValidate();
            Props.onValidate();
            Details.onValidate();
            Backdrops.onValidate();
            Deposits.onValidate();
            Sky.onValidate();
        }

		public void updateAmplitudes()
		{
			Array.Resize(ref Heightmap.NoiseAmplitudes, NoiseAmplitudeCount);
		}

        public int getHeightmapSize()
        {
            // Only the heightmap adds 1 after multiplying, so exponent 8 and 2 chunks give 256 * 2
            // + 1 = 513.
            return MathUtil.intPow(2, Heightmap.ChunkBaseSize) * Main.Chunks + 1;
        }

        public int getAlphamapSize()
        {
            return MathUtil.intPow(2, Alphamap.ChunkBaseSize) * Main.Chunks;
        }

        public int getDetailSize()
        {
            return MathUtil.intPow(2, Details.ChunkBaseSize) * Main.Chunks;
        }

        public float getHeightCellSize()
        {
            // Gives the meters per heightmap cell within one chunk, for example 512 / 256 = 2.
            return Main.ChunkSize.x / MathUtil.intPow(2, Heightmap.ChunkBaseSize);
        }

        public void arrange()
        {
            Trees.arrange();
        }
    }
}
