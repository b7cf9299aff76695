/*
 * Holds engine-level constants: the time-slicing size, the input axis and namespace names, the
 * physics layer names, and each layer's index and single-bit mask. The index and mask fields are
 * static readonly and are computed through LayerMask.NameToLayer when the class is first used.
 * Because of that, every listed layer name must exist in the project's layer settings.
 */
using UnityEngine;

namespace DawnOfMan
{
    public static class GameConstants
    {
        public const int TimeSlicing = 64;
        /// <summary>
        /// Equals TimeSlicing - 1, so for a non-negative n, n &amp; 63 gives the same result as n %
        /// 64.
        /// </summary>
        public const int TimeSlicingMask = 63;

        public const string AxisZoom = "Zoom";

        public const string NamespaceName = "DawnOfMan";

        public const string HumansLayerName = "Humans";
        public const string AnimalsLayerName = "Animals";
        public const string FlyingAnimalsLayerName = "FlyingAnimals";
        public const string StructuresLayerName = "Structures";
        public const string StructurePropsLayerName = "StructureProps";
        public const string MarkersLayerName = "Markers";
        public const string BillboardMarkersLayerName = "BillboardMarkers";
        public const string BridgesLayerName = "Bridges";

        /// <summary>
        /// NameToLayer returns -1 when no layer has the given name.
        /// </summary>
        public static readonly int HumansLayerIndex = LayerMask.NameToLayer(HumansLayerName);
        public static readonly int AnimalsLayerIndex = LayerMask.NameToLayer(AnimalsLayerName);
        public static readonly int FlyingAnimalsLayerIndex = LayerMask.NameToLayer(FlyingAnimalsLayerName);
        public static readonly int StructuresLayerIndex = LayerMask.NameToLayer(StructuresLayerName);
        public static readonly int StructurePropsLayerIndex = LayerMask.NameToLayer(StructurePropsLayerName);
        public static readonly int MarkersLayerIndex = LayerMask.NameToLayer(MarkersLayerName);
        public static readonly int BillboardMarkersLayerIndex = LayerMask.NameToLayer(BillboardMarkersLayerName);
        public static readonly int BridgesLayerIndex = LayerMask.NameToLayer(BridgesLayerName);

        /// <summary>
        /// Each mask is one bit: index 8 gives 1 &lt;&lt; 8 = 256. Masks can be combined with | to
        /// cover several layers.
        /// </summary>
        public static readonly int HumansLayerMask = 1 << HumansLayerIndex;
        public static readonly int AnimalsLayerMask = 1 << AnimalsLayerIndex;
        public static readonly int FlyingAnimalsLayerMask = 1 << FlyingAnimalsLayerIndex;
        public static readonly int StructuresLayerMask = 1 << StructuresLayerIndex;
        public static readonly int StructurePropsLayerMask = 1 << StructurePropsLayerIndex;
        public static readonly int MarkersLayerMask = 1 << MarkersLayerIndex;
        public static readonly int BillboardMarkersLayerMask = 1 << BillboardMarkersLayerIndex;
        public static readonly int BridgesLayerMask = 1 << BridgesLayerIndex;

        public const string IconsFolder = "Main/Icons/";
        public const string TaskMarkersFolder = "Main/TaskMarkers/";
        
        
    }
}
