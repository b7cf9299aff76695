/*
 * Records one selected entity together with the visual changes made to show it, and undoes those
 * changes in destroy. While the selection look is applied, callers register the selection object,
 * each renderer's original shaders and each filter's original mesh. destroy then deletes the
 * selection object, puts the shaders and meshes back, and destroys the entity itself only when it
 * is temporary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class SelectionEntry
	{
		public SelectionEntry(PhysicalEntity entity)
		{
			mEntity = entity;
			mOriginalShaders = new List<KeyValuePair<Renderer, Shader[]>>();
			mOriginalMeshes = new List<KeyValuePair<MeshFilter, Mesh>>();
		}
		
		public void setSelectionObject(GameObject selectionObject)
		{
			mSelectionObject = selectionObject;
		}
		
		public PhysicalEntity getEntity()
		{
			return mEntity;
		}
		
		public void addShaders(Renderer renderer,  Shader[] shaders)
		{
			mOriginalShaders.Add(new KeyValuePair<Renderer, Shader[]>(renderer, shaders));
		}
		
		public void addMesh(MeshFilter filter,  Mesh mesh)
		{
			mOriginalMeshes.Add(new KeyValuePair<MeshFilter, Mesh>(filter, mesh));
		}
		
		public void destroy()
		{
			if(mEntity.isTemporary())
			{
				mEntity.destroy();
			}
			
			GameObject.Destroy(mSelectionObject);
			
			foreach(KeyValuePair<Renderer, Shader[]> pair in mOriginalShaders)
			{
				if (pair.Key != null)
				{
					Renderer renderer = pair.Key;
					// The saved array is matched to the materials by index, so it must have at
					// least as many entries as the renderer has materials.
					Shader[] shaders = pair.Value;
					Material[] materials = renderer.materials;
					for(int i = 0; i < materials.Length; ++i)
					{
						materials[i].shader = shaders[i];
					}
				}
			}
			
			mOriginalShaders.Clear();
			
			foreach(KeyValuePair<MeshFilter, Mesh> pair in mOriginalMeshes)
			{
				if (pair.Key != null)
				{
					// The replacement mesh is destroyed before the original is assigned back.
					GameObject.Destroy(pair.Key.mesh);
					pair.Key.mesh = pair.Value;
				}
			}
			
			mOriginalMeshes.Clear();
			
		}
		
		private PhysicalEntity mEntity;
		private GameObject mSelectionObject;
		private List<KeyValuePair<Renderer, Shader[]>> mOriginalShaders;
		private List<KeyValuePair<MeshFilter, Mesh>> mOriginalMeshes;
	}
}
