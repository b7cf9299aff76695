namespace DawnOfMan
{
	/// <summary>
	/// Terrain texture layer (0..6) that foundations paint. The terrain generator paints
	/// layers 0, 1, 2, 4 and 5 and leaves 3 and 6 free.
	/// </summary>
	public enum TerrainTexture
	{
		Dirt = 3,
		Field = 6,
		Crop = 1
	}
}
