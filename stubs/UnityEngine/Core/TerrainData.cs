// Stand-in for UnityEngine's TerrainData: the store of heights, alphamaps, detail layers and tree instances.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stores heightmaps, alphamaps, detail layers and tree instances in plain arrays and lists,
	/// and samples heights for the terrain and its collider.
	/// </summary>
	public class TerrainData : Object
	{
		int mHeightmapResolution;
		int mAlphamapResolution;
		int mDetailResolution;
		float[,] mHeights = new float[0, 0];
		float[,,] mAlphamaps;
		readonly Dictionary<int, int[,]> mDetailLayers = new Dictionary<int, int[,]>();
		readonly List<TreeInstance> mTreeInstances = new List<TreeInstance>();

		public Vector3 size { get; set; }
		public int baseMapResolution { get; set; }
		public SplatPrototype[] splatPrototypes { get; set; }
		public TreePrototype[] treePrototypes { get; set; }
		public DetailPrototype[] detailPrototypes { get; set; }
		public Color wavingGrassTint { get; set; }

		public int heightmapResolution
		{
			get { return mHeightmapResolution; }
			// Unity rounds this to a power of two plus one within its limits, but this stub takes
			// the value as given and clears all heights.
			set { mHeightmapResolution = value; mHeights = new float[value, value]; }
		}

		/// <summary>
		/// Unity can also read this value, but this stub only lets it be set.
		/// </summary>
		public int alphamapResolution
		{
			set { mAlphamapResolution = value; mAlphamaps = null; }
		}

		/// <summary>
		/// The per-patch resolution is ignored here, unlike in Unity.
		/// </summary>
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			mDetailResolution = detailResolution;
			mDetailLayers.Clear();
		}

		// All maps are [y, x] (alphamaps [y, x, layer]); a Get returns what was Set.
		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] result = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					result[y, x] = mHeights[yBase + y, xBase + x];
			return result;
		}

		// Heights are fractions of size.y, clamped to 0..1 as Unity stores them.
		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			for (int y = 0; y < heights.GetLength(0); y++)
				for (int x = 0; x < heights.GetLength(1); x++)
					mHeights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
		}

		/// <summary>
		/// Before any SetAlphamaps call, this stub returns a map with no layers, where Unity
		/// returns one layer for each terrain layer.
		/// </summary>
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			int layers = mAlphamaps == null ? 0 : mAlphamaps.GetLength(2);
			float[,,] result = new float[height, width, layers];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int k = 0; k < layers; k++)
						result[j, i, k] = mAlphamaps[y + j, x + i, k];
			return result;
		}

		/// <summary>
		/// The layer count is taken from the map, and a different count replaces the stored
		/// weights, while Unity rejects a map whose layer count does not match its terrain layers.
		/// </summary>
		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int layers = map.GetLength(2);
			if (mAlphamaps == null || mAlphamaps.GetLength(2) != layers)
				mAlphamaps = new float[mAlphamapResolution, mAlphamapResolution, layers];
			for (int j = 0; j < map.GetLength(0); j++)
				for (int i = 0; i < map.GetLength(1); i++)
					for (int k = 0; k < layers; k++)
						mAlphamaps[y + j, x + i, k] = map[j, i, k];
		}

		// Detail layers are clipped to the terrain, as Unity's detail patches are: cells outside read 0
		// and writes to them are dropped.
		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			int[,] result = new int[height, width];
			if (mDetailLayers.TryGetValue(layer, out int[,] details))
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						if (insideDetail(xBase + x, yBase + y))
							result[y, x] = details[yBase + y, xBase + x];
			}
			return result;
		}

		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			if (!mDetailLayers.TryGetValue(layer, out int[,] stored))
				mDetailLayers[layer] = stored = new int[mDetailResolution, mDetailResolution];
			for (int y = 0; y < details.GetLength(0); y++)
				for (int x = 0; x < details.GetLength(1); x++)
					if (insideDetail(xBase + x, yBase + y))
						stored[yBase + y, xBase + x] = details[y, x];
		}

		bool insideDetail(int x, int y) => x >= 0 && y >= 0 && x < mDetailResolution && y < mDetailResolution;

		public int treeInstanceCount => mTreeInstances.Count;
		public TreeInstance GetTreeInstance(int index) => mTreeInstances[index];
		public void SetTreeInstance(int index, TreeInstance instance) { mTreeInstances[index] = instance; }
		internal void addTreeInstance(TreeInstance instance) { mTreeInstances.Add(instance); }

		// A copy both ways, as Unity's property.
		public TreeInstance[] treeInstances
		{
			get { return mTreeInstances.ToArray(); }
			set { mTreeInstances.Clear(); mTreeInstances.AddRange(value); }
		}

		// Height in world units at a terrain-local point, bilinear over the heightmap and clamped to its edges.
		internal float interpolateHeight(float localX, float localZ)
		{
			int last = mHeightmapResolution - 1;
			if (last < 1)
				return 0f;
			float fx = Mathf.Clamp01(localX / size.x) * last, fz = Mathf.Clamp01(localZ / size.z) * last;
			int ix = System.Math.Min((int)fx, last - 1), iz = System.Math.Min((int)fz, last - 1);
			float tx = fx - ix, tz = fz - iz;
			float h0 = mHeights[iz, ix] + (mHeights[iz, ix + 1] - mHeights[iz, ix]) * tx;
			float h1 = mHeights[iz + 1, ix] + (mHeights[iz + 1, ix + 1] - mHeights[iz + 1, ix]) * tx;
			return (h0 + (h1 - h0) * tz) * size.y;
		}
	}
}
