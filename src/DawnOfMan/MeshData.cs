/*
 * Keeps a renderer's material array and its own copy of the renderer's mesh, so that geometry
 * stays available until destroy frees the copy and clears the reference.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class MeshData
    {
        private Material[] mMaterials;
        private Mesh mMesh;

        public MeshData(Renderer renderer)
        {
            mMaterials = renderer.materials;
            mMesh = GameObject.Instantiate(renderer.gameObject.GetComponent<MeshFilter>().mesh);
        }

        public void destroy()
        {
            GameObject.Destroy(mMesh);
            mMesh = null;
        }

        public Material[] getMaterials() { return mMaterials; }

        public Mesh getMesh() { return mMesh; }
    }
}
