using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Destroys the materials and meshes it is given when its game object is destroyed, since Unity
	/// does not free per-object copies by itself.
	/// </summary>
	public class CleanupBehaviour : MonoBehaviour
	{
		private ObjectList<Material> mMaterials = new ObjectList<Material>();
		private ObjectList<Mesh> mMeshes = new ObjectList<Mesh>();

		public void addMaterial(Material material)
		{
			mMaterials.add(material);
		}

		public void addMaterials(Material[] materials)
		{
			mMaterials.add(materials);
		}

		public void addMesh(Mesh mesh)
		{
			mMeshes.add(mesh);
		}

		private void OnDestroy()
		{
			mMaterials.destroy();
			mMeshes.destroy();
		}
	}
}
