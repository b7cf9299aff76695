// Stand-in for UnityEngine's Terrain: a height field component over a TerrainData; drawing settings are only held.
namespace UnityEngine
{
	public sealed class Terrain : Behaviour
	{
		public enum MaterialType
		{
			Custom = 3
		}

		public TerrainData terrainData { get; set; }
		public Material materialTemplate { get; set; }
		public MaterialType materialType { get; set; }
		public float basemapDistance { get; set; }
		public bool drawTreesAndFoliage { get; set; } = true;
		public bool castShadows { get; set; }
		public bool collectDetailPatches { get; set; }
		public float detailObjectDensity { get; set; }
		public float detailObjectDistance { get; set; }
		public float heightmapPixelError { get; set; }

		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
		{
			GameObject gameObject = new GameObject("Terrain");
			gameObject.AddComponent<Terrain>().terrainData = assignTerrain;
			gameObject.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return gameObject;
		}

		public void AddTreeInstance(TreeInstance instance) { terrainData.addTreeInstance(instance); }

		// Height above the terrain's own position at a world position (the terrain's rotation and scale are ignored, as in Unity).
		public float SampleHeight(Vector3 worldPosition)
		{
			Vector3 local = worldPosition - transform.position;
			return terrainData.interpolateHeight(local.x, local.z);
		}

		public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }
	}
}
