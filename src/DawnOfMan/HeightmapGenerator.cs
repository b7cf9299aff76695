using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Builds the raw heightmap of a new terrain. Each noise amplitude weights one octave, coarsest
	/// first, and the heights lie between 0 and the sum of the amplitudes. The same seed gives the
	/// same heights.
	/// </summary>
	public abstract class HeightmapGenerator
	{
		public abstract float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random);

		protected static float getAmplitudeSum(float[] noiseAmplitudes)
		{
			float sum = 0.0f;
			for (int i = 0; i < noiseAmplitudes.Length; i++)
			{
				sum += noiseAmplitudes[i];
			}
			return sum;
		}
	}
}
