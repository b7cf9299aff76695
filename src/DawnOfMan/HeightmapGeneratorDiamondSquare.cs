using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Midpoint displacement on a 2^n + 1 grid. The corners take the first amplitude and every
	/// halving of the step takes the next one; steps past the last amplitude only interpolate.
	/// </summary>
	public class HeightmapGeneratorDiamondSquare : HeightmapGenerator
	{
		public override float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random)
		{
			// Sizes that are not 2^n + 1 (e.g. 3 chunks give 769) are cut from the next larger grid.
			int step = 1;
			while (step + 1 < size)
			{
				step *= 2;
			}
			int gridSize = step + 1;
			var grid = new float[gridSize, gridSize];

			// The corners start half the remaining amplitudes up, so the later displacements of
			// plus or minus half an amplitude keep every height within 0 and the sum.
			float firstAmplitude = getAmplitude(noiseAmplitudes, 0);
			float baseHeight = (getAmplitudeSum(noiseAmplitudes) - firstAmplitude) * 0.5f;
			grid[0, 0] = baseHeight + random.range01() * firstAmplitude;
			grid[step, 0] = baseHeight + random.range01() * firstAmplitude;
			grid[0, step] = baseHeight + random.range01() * firstAmplitude;
			grid[step, step] = baseHeight + random.range01() * firstAmplitude;

			for (int level = 1; step > 1; level++, step /= 2)
			{
				int half = step / 2;
				float amplitude = getAmplitude(noiseAmplitudes, level);

				// Diamond step: the centre of every square.
				for (int x = half; x < gridSize; x += step)
				{
					for (int z = half; z < gridSize; z += step)
					{
						float average = (grid[x - half, z - half] + grid[x + half, z - half] +
						                 grid[x - half, z + half] + grid[x + half, z + half]) * 0.25f;
						grid[x, z] = average + (random.range01() - 0.5f) * amplitude;
					}
				}

				// Square step: the edge midpoints, from the neighbours that lie inside the grid.
				for (int x = 0; x < gridSize; x += half)
				{
					for (int z = (x + half) % step; z < gridSize; z += step)
					{
						float sum = 0.0f;
						int count = 0;
						if (x >= half) { sum += grid[x - half, z]; count++; }
						if (x + half < gridSize) { sum += grid[x + half, z]; count++; }
						if (z >= half) { sum += grid[x, z - half]; count++; }
						if (z + half < gridSize) { sum += grid[x, z + half]; count++; }
						grid[x, z] = sum / count + (random.range01() - 0.5f) * amplitude;
					}
				}
			}

			if (gridSize == size)
			{
				return grid;
			}

			var heightmap = new float[size, size];
			for (int x = 0; x < size; x++)
			{
				for (int z = 0; z < size; z++)
				{
					heightmap[x, z] = grid[x, z];
				}
			}
			return heightmap;
		}

		private static float getAmplitude(float[] noiseAmplitudes, int level)
		{
			return level < noiseAmplitudes.Length ? noiseAmplitudes[level] : 0.0f;
		}
	}
}
