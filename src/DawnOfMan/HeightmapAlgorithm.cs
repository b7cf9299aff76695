namespace DawnOfMan
{
	/// <summary>
	/// Heightmap generator that TerrainManager picks.
	/// </summary>
	public enum HeightmapAlgorithm
	{
		DiamondSquare,
		Perlin,
		HexPerlin
	}
}
