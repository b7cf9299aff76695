using DawnOfMan;
using MeldeMex;
using Xunit;

// The heightmap algorithms as TerrainManager picks them and TerrainGenerator calls them: a seed
// always gives the same map, and the heights stay within 0 and the sum of the amplitudes.
public class HeightmapGeneratorTests
{
	// The default amplitudes of TerrainParameters.
	private static float[] amplitudes()
	{
		return new TerrainParameters().Heightmap.NoiseAmplitudes;
	}

	private static HeightmapGenerator create(HeightmapAlgorithm algorithm)
	{
		switch (algorithm)
		{
			case HeightmapAlgorithm.DiamondSquare: return new HeightmapGeneratorDiamondSquare();
			case HeightmapAlgorithm.Perlin: return new HeightmapGeneratorPerlin();
			default: return new HeightmapGeneratorHexPerlin();
		}
	}

	[Theory]
	[InlineData(HeightmapAlgorithm.DiamondSquare)]
	[InlineData(HeightmapAlgorithm.Perlin)]
	[InlineData(HeightmapAlgorithm.HexPerlin)]
	public void SameSeedGivesSameHeights(HeightmapAlgorithm algorithm)
	{
		float[,] first = create(algorithm).generate(257, amplitudes(), new RandomGenerator(42));
		float[,] second = create(algorithm).generate(257, amplitudes(), new RandomGenerator(42));
		float[,] other = create(algorithm).generate(257, amplitudes(), new RandomGenerator(43));

		Assert.Equal(first, second);
		Assert.NotEqual(first, other);
	}

	// 769 is the size of a three-chunk map, which is not 2^n + 1.
	[Theory]
	[InlineData(HeightmapAlgorithm.DiamondSquare, 257)]
	[InlineData(HeightmapAlgorithm.DiamondSquare, 769)]
	[InlineData(HeightmapAlgorithm.Perlin, 257)]
	[InlineData(HeightmapAlgorithm.HexPerlin, 257)]
	public void HeightsFillTheMapWithinTheAmplitudes(HeightmapAlgorithm algorithm, int size)
	{
		float[] noiseAmplitudes = amplitudes();
		float sum = 0;
		foreach (float amplitude in noiseAmplitudes)
			sum += amplitude;

		float[,] heightmap = create(algorithm).generate(size, noiseAmplitudes, new RandomGenerator(7));

		Assert.Equal(size, heightmap.GetLength(0));
		Assert.Equal(size, heightmap.GetLength(1));
		float min = float.MaxValue;
		float max = float.MinValue;
		foreach (float height in heightmap)
		{
			min = System.Math.Min(min, height);
			max = System.Math.Max(max, height);
		}
		Assert.True(min >= 0 && max <= sum, "heights " + min + ".." + max + " outside 0.." + sum);
		// TerrainGenerator normalises by max - min, so the map must not be flat.
		Assert.True(max - min > 0.05f, "flat map: " + min + ".." + max);
	}
}
