using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// The Perlin octaves on a triangular lattice, whose cells around each lattice point are
	/// hexagons (simplex noise), so the landforms show no square grid alignment.
	/// </summary>
	public class HeightmapGeneratorHexPerlin : HeightmapGeneratorPerlin
	{
		private static readonly float Skew = 0.5f * (Mathf.Sqrt(3.0f) - 1.0f);
		private static readonly float Unskew = (3.0f - Mathf.Sqrt(3.0f)) / 6.0f;

		protected override float noise(float x, float z, int[] permutation)
		{
			// Skewing turns the triangular lattice into squares split along the diagonal.
			float skew = (x + z) * Skew;
			int cellX = Mathf.FloorToInt(x + skew);
			int cellZ = Mathf.FloorToInt(z + skew);
			float unskew = (cellX + cellZ) * Unskew;
			float x0 = x - (cellX - unskew);
			float z0 = z - (cellZ - unskew);

			// The middle corner of the triangle depends on which side of the diagonal the point is.
			int middleX = x0 > z0 ? 1 : 0;
			int middleZ = 1 - middleX;
			float x1 = x0 - middleX + Unskew;
			float z1 = z0 - middleZ + Unskew;
			float x2 = x0 - 1.0f + 2.0f * Unskew;
			float z2 = z0 - 1.0f + 2.0f * Unskew;

			cellX &= 255;
			cellZ &= 255;
			float sum = corner(permutation[cellX + permutation[cellZ]], x0, z0) +
			            corner(permutation[cellX + middleX + permutation[cellZ + middleZ]], x1, z1) +
			            corner(permutation[cellX + 1 + permutation[cellZ + 1]], x2, z2);
			// Scales the sum of the three corners to about -1..1.
			return 70.0f * sum;
		}

		private static float corner(int hash, float x, float z)
		{
			float t = 0.5f - x * x - z * z;
			if (t < 0.0f)
			{
				return 0.0f;
			}
			t *= t;
			return t * t * gradient(hash, x, z);
		}
	}
}
