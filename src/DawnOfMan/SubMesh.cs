using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Collects the triangles of submeshes whose materials were merged into one group.
    /// </summary>
    public class SubMesh
    {
        private Material mMaterial;
        private List<int> mTriangles;

        public SubMesh() => mTriangles = new List<int>();

        public Material getMaterial() { return mMaterial; }

        public int[] buildTriangleArray()
        {
            return mTriangles.ToArray();
        }

        /// <summary>
        /// A later material whose name starts with Branches or Leaves replaces the current one.
        /// Otherwise the first material is kept.
        /// </summary>
        public void addTriangles(Material material, int[] triangles)
        {
            // Prefer leaves as materials, these contain all the logic and the branch material is a omitted
            if (mMaterial == null || material.name.StartsWith("Branches") || material.name.StartsWith("Leaves"))
            {
                mMaterial = material;
            }

            mTriangles.AddRange(triangles);
        }
    }
}
