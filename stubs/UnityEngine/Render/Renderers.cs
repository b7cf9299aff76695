// Stand-ins for UnityEngine's renderers (Renderer and its kinds) and BillboardAsset: they hold their materials and settings and draw nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mMaterials = new Material[0];
		bool mOwnMaterials;

		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		public Material[] sharedMaterials { get => (Material[])mMaterials.Clone(); set { mMaterials = (Material[])value.Clone(); mOwnMaterials = false; } }
		public Material sharedMaterial { get => mMaterials.Length > 0 ? mMaterials[0] : null; set => sharedMaterials = withFirst(value); }
		// As in Unity, reading material(s) gives this renderer its own copies of shared materials.
		public Material[] materials
		{
			get
			{
				if (!mOwnMaterials) { mMaterials = Array.ConvertAll(mMaterials, m => m == null ? null : new Material(m)); mOwnMaterials = true; }
				return (Material[])mMaterials.Clone();
			}
			set { mMaterials = (Material[])value.Clone(); mOwnMaterials = true; }
		}
		public Material material { get => materials.Length > 0 ? mMaterials[0] : null; set => materials = withFirst(value); }

		Material[] withFirst(Material first)
		{
			Material[] materials = mMaterials.Length > 0 ? (Material[])mMaterials.Clone() : new Material[1];
			materials[0] = first;
			return materials;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { }

		// A clone shares the materials but owns none of them, as in Unity.
		internal override Object memberwiseCopy()
		{
			Renderer copy = (Renderer)base.memberwiseCopy();
			copy.mOwnMaterials = false;
			return copy;
		}

		internal virtual Mesh boundsMesh { get { MeshFilter filter = GetComponent<MeshFilter>(); return filter != null ? filter.sharedMesh : null; } }

		// World-space box around the mesh's local bounds; a renderer without a mesh gives an empty box at its position.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = boundsMesh;
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Vector3[] corners = new Vector3[8];
				for (int i = 0; i < 8; i++)
					corners[i] = transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
				return Bounds.enclose(corners);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		internal override Mesh boundsMesh => sharedMesh;
	}

	public class BillboardAsset : Object
	{
		public Material material { get; set; }
	}

	public class BillboardRenderer : Renderer
	{
		public BillboardAsset billboard { get; set; }
	}

	public class LineRenderer : Renderer
	{
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public int positionCount { set { } }
		public void SetPosition(int index, Vector3 position) { }
	}

	public class TrailRenderer : Renderer
	{
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}
}
