using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Centralized constants for terrain generation.
    /// Consolidates magic numbers found across multiple terrain generator classes.
    /// </summary>
    public static class TerrainConstants
    {
        // ==================== TERRAIN HEIGHT & WATER ====================

        /// <summary>
        /// Base terrain height value (normalized 0-1). All terrain comparisons use this as reference.
        /// </summary>
        public const float BaseHeight = 0.1f;

        /// <summary>
        /// Water plane offset from terrain height (in world units).
        /// Water sits slightly above the base terrain level.
        /// </summary>
        public const float WaterOffset = 2.0f;

        /// <summary>
        /// Minimum distance from terrain edge that is considered playable area.
        /// Features (POIs, AI, enemy) must be within this margin.
        /// </summary>
        public const float PlayableAreaMargin = 256f;

        // ==================== LAYER NAMES ====================

        /// <summary>
        /// Unity layer name for water plane collider.
        /// </summary>
        public const string WaterPlaneLayerName = "WaterPlane";

        /// <summary>
        /// Unity layer name for terrain (ground).
        /// </summary>
        public const string TerrainLayerName = "Terrain";

        /// <summary>
        /// Unity layer name for small props (grass, tiny rocks).
        /// </summary>
        public const string SmallPropsLayerName = "SmallProps";

        /// <summary>
        /// Unity layer name for medium props (bushes, logs).
        /// </summary>
        public const string MediumPropsLayerName = "MediumProps";

        /// <summary>
        /// Unity layer name for large props (trees).
        /// </summary>
        public const string LargePropsLayerName = "LargeProps";

        // ==================== LAYER INDICES (CACHED) ====================

        /// <summary>
        /// Cached layer index for terrain. Use this instead of calling LayerMask.NameToLayer repeatedly.
        /// </summary>
        public static readonly int TerrainLayerIndex = LayerMask.NameToLayer(TerrainLayerName);

        /// <summary>
        /// Cached layer index for water plane. Use this instead of calling LayerMask.NameToLayer repeatedly.
        /// </summary>
        public static readonly int WaterPlaneLayerIndex = LayerMask.NameToLayer(WaterPlaneLayerName);

        /// <summary>
        /// Cached layer index for small props.
        /// </summary>
        public static readonly int SmallPropsLayerIndex = LayerMask.NameToLayer(SmallPropsLayerName);

        /// <summary>
        /// Cached layer index for medium props.
        /// </summary>
        public static readonly int MediumPropsLayerIndex = LayerMask.NameToLayer(MediumPropsLayerName);

        /// <summary>
        /// Cached layer index for large props.
        /// </summary>
        public static readonly int LargePropsLayerIndex = LayerMask.NameToLayer(LargePropsLayerName);

        /// <summary>
        /// Cached bitmask for terrain layer. Use for raycasts and layer masks.
        /// </summary>
        public static readonly int TerrainLayerMask = 1 << TerrainLayerIndex;

        /// <summary>
        /// Cached bitmask for water plane layer. Use for raycasts and layer masks.
        /// </summary>
        public static readonly int WaterPlaneLayerMask = 1 << WaterPlaneLayerIndex;

        // ==================== TERRAIN DETAIL RENDERING ====================

        /// <summary>
        /// Distance at which terrain detail prototypes begin rendering.
        /// </summary>
        public const float BaseMapDistance = 4000f;

        /// <summary>
        /// Resolution per detail patch for terrain details (grass on terrain, detail layer).
        /// </summary>
        public const int DetailResolutionPerPatch = 32;

        // ==================== PROP VOLUMES (Cubic Meters) ====================

        /// <summary>
        /// Volume of a medium prop (bushes, logs) in cubic meters. Used for density calculations.
        /// </summary>
        public const float MediumPropVolume = 25f;

        /// <summary>
        /// Volume of a large prop (trees) in cubic meters. Used for density calculations.
        /// </summary>
        public const float LargePropVolume = 150f;

        // ==================== WIND STRENGTH ====================

        /// <summary>
        /// Default wind strength multipliers per prop size.
        /// Index: 0 = small, 1 = medium, 2 = large
        /// </summary>
        public static readonly float[] WindStrenghts = new float[] { 0.1f, 0.2f, 0.3f };

        // ==================== BIOME TRANSITIONS ====================

        /// <summary>
        /// Time in seconds before switching snow layer (transition fade-in delay).
        /// </summary>
        public const float SwitchToSnowDelay = 12f;

        /// <summary>
        /// Total transition time in seconds for biome layer fade in/out.
        /// </summary>
        public const float TransitionTime = 8f;

        /// <summary>
        /// Transition speed (fraction per frame) for humidity smoothing.
        /// </summary>
        public const float TransitionSpeed = 0.125f;
    }
}
