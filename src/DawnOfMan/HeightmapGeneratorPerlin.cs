using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Sums one gradient noise octave per amplitude. Octave 0 spans two noise cells across the map
	/// and each further octave doubles the frequency; every octave gets its own shuffled gradients
	/// and offset, drawn from the random generator.
	/// </summary>
	public class HeightmapGeneratorPerlin : HeightmapGenerator
	{
		public override float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random)
		{
			var heightmap = new float[size, size];
			for (int octave = 0; octave < noiseAmplitudes.Length; octave++)
			{
				float amplitude = noiseAmplitudes[octave];
				float frequency = (2 << octave) / (float)(size - 1);
				int[] permutation = createPermutation(random);
				float offsetX = random.range(0.0f, 256.0f);
				float offsetZ = random.range(0.0f, 256.0f);

				for (int x = 0; x < size; x++)
				{
					for (int z = 0; z < size; z++)
					{
						// Noise in -1..1 becomes 0..1 times the amplitude.
						float value = noise(x * frequency + offsetX, z * frequency + offsetZ, permutation);
						heightmap[x, z] += (value * 0.5f + 0.5f) * amplitude;
					}
				}
			}
			return heightmap;
		}

		/// <summary>
		/// Perlin noise on the square lattice, in -1..1.
		/// </summary>
		protected virtual float noise(float x, float z, int[] permutation)
		{
			int cellX = Mathf.FloorToInt(x);
			int cellZ = Mathf.FloorToInt(z);
			x -= cellX;
			z -= cellZ;
			cellX &= 255;
			cellZ &= 255;
			float u = fade(x);
			float v = fade(z);

			int a = permutation[cellX] + cellZ;
			int b = permutation[cellX + 1] + cellZ;
			float bottom = Mathf.Lerp(gradient(permutation[a], x, z), gradient(permutation[b], x - 1, z), u);
			float top = Mathf.Lerp(gradient(permutation[a + 1], x, z - 1), gradient(permutation[b + 1], x - 1, z - 1), u);
			return Mathf.Lerp(bottom, top, v);
		}

		/// <summary>
		/// Dot product with one of eight gradients: the four diagonals and the four axes.
		/// </summary>
		protected static float gradient(int hash, float x, float z)
		{
			switch (hash & 7)
			{
				case 0: return x + z;
				case 1: return -x + z;
				case 2: return x - z;
				case 3: return -x - z;
				case 4: return x;
				case 5: return -x;
				case 6: return z;
				default: return -z;
			}
		}

		private static float fade(float t)
		{
			return t * t * t * (t * (t * 6 - 15) + 10);
		}

		/// <summary>
		/// A shuffled 0..255 table, repeated once so lookups of an index plus one never wrap.
		/// </summary>
		private static int[] createPermutation(RandomGenerator random)
		{
			var permutation = new int[512];
			for (int i = 0; i < 256; i++)
			{
				permutation[i] = i;
			}
			for (int i = 255; i > 0; i--)
			{
				int j = random.range(0, i + 1);
				int swap = permutation[i];
				permutation[i] = permutation[j];
				permutation[j] = swap;
			}
			for (int i = 0; i < 256; i++)
			{
				permutation[256 + i] = permutation[i];
			}
			return permutation;
		}
	}
}
