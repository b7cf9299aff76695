using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Destroys the materials and meshes it is given when its game object is destroyed, since Unity
	/// does not free per-object copies by itself.
	/// </summary>
	public class CleanupBehaviour : MonoBehaviour
	{
		private List<Material> mMaterials = new List<Material>();
		private List<Mesh> mMeshes = new List<Mesh>();

		public void addMaterial(Material material)
		{
			mMaterials.Add(material);
		}

		public void addMaterials(Material[] materials)
		{
			mMaterials.AddRange(materials);
		}

		public void addMesh(Mesh mesh)
		{
			mMeshes.Add(mesh);
		}

		private void OnDestroy()
		{
			for (int i = 0; i < mMaterials.Count; i++)
			{
				Object.Destroy(mMaterials[i]);
			}
			for (int i = 0; i < mMeshes.Count; i++)
			{
				Object.Destroy(mMeshes[i]);
			}
		}
	}
}
