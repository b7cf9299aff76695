// Stand-in for UnityEngine's LayerMask: a fixed index per layer name, as the project's layer settings would give.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers at their places, then the project's layers from 8 on.
		static readonly string[] mNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Terrain", "WaterPlane", "SmallProps", "MediumProps", "LargeProps", "Humans", "Animals", "FlyingAnimals",
			"Structures", "StructureProps", "Markers", "BillboardMarkers", "Bridges" };

		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(mNames, layerName);
	}
}
