/*
 * Wraps one instantiated tree model with its index, a model type and the indices of its harvested,
 * diseased and young counterparts. The constructor does all the work once: it turns the model's
 * child colliders into bounding volumes and sorts renderer materials by name into leaf and branch
 * arrays, plus a billboard array. Callers can then retint or reshade a model without searching its
 * hierarchy again. The model type decides which texture of a TreeVariation the albedo getters
 * return.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class TreeModel
    {
        private readonly GameObject mModel;
        private readonly int mIndex;
        /// <summary>
        /// Linked model indices use -1 for "none". The harvested index comes from the constructor,
        /// and all three can be set afterwards.
        /// </summary>
        private int mHarvestedIndex;
        private int mDiseasedIndex;
        private int mYoungIndex;

        private readonly TreeModelType mTreeModelType;

        private readonly BoundingVolume[] mBounds;

        // Quick access to shared materials
        private readonly Material[] mLeafMaterials;
        private readonly Material[] mBranchMaterials;
        private readonly Material[] mBillboardMaterials;

        public TreeModel(GameObject model, int index, TreeModelType treeModelType = TreeModelType.Normal, int harvestedIndex = -1)
        {
            mModel = model;
            mIndex = index;
            mHarvestedIndex = harvestedIndex;
            mTreeModelType = treeModelType;

            mDiseasedIndex = -1;
            mYoungIndex = -1;

            // Extract bounds from the collider in the model
            Collider[] colliders = model.GetComponentsInChildren<Collider>();
            // Each collider gives one bounding volume, in the order GetComponentsInChildren
            // returns them.
            if (colliders != null && colliders.Length > 0)
            {
                mBounds = new BoundingVolume[colliders.Length];

                for (int i = 0; i < colliders.Length; i++)
                {
                    // If a collider is not a sphere, capsule or box, the conversion throws and
                    // construction fails.
                    mBounds[i] = colliderToBoundingVolume(colliders[i]);
                }
            }
            // Add a fake bounding volume next to center on the trunk in case no collider exists, this can happen for some weird tree models
            else
            {
                Debug.LogWarning("Tree model has no colliders: " + model.name);

                mBounds = new BoundingVolume[1];
                // Takes the shared mesh of the first MeshFilter found, so it needs at least one
                // MeshFilter in the hierarchy.
                Bounds b = model.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
                // The fallback sphere sits on the local vertical axis at the bounds' centre
                // height, with the smallest extent as its radius. For example, center.y 4 and
                // extents (2, 5, 1.5) give a sphere at (0, 4, 0) with radius 1.5.
                mBounds[0] = new BoundingVolumeSphere(new Vector3(0.0f, b.center.y, 0.0f), Mathf.Min(Mathf.Min(b.extents.x, b.extents.y), b.extents.z));
            }

            // Quick access to shared materials

            MeshRenderer[] allRenderers = model.GetComponentsInChildren<MeshRenderer>(true);

            List<Material> leafMaterials = new List<Material>();
            List<Material> branchMaterials = new List<Material>();

            // Inactive children are included. A material whose name holds both "Leaves" and
            // "Branches" is added to both lists.
            for (int i = 0; i < allRenderers.Length; i++)
            {
                foreach (Material material in allRenderers[i].materials)
                {
                    if (isLeafMaterial(material)) leafMaterials.Add(material);

                    if (isBranchMaterial(material)) branchMaterials.Add(material);
                }
            }

            List<Material> billboardMaterials = new List<Material>();
            BillboardRenderer[] allBillboards = model.GetComponentsInChildren<BillboardRenderer>(true);
            for (int i = 0; i < allBillboards.Length; i++)
            {
                // Each billboard contributes the material of its billboard asset, not the
                // renderer's own material array.
                billboardMaterials.Add(allBillboards[i].billboard.material);
            }

            mLeafMaterials = leafMaterials.ToArray();
            mBranchMaterials = branchMaterials.ToArray();
            mBillboardMaterials = billboardMaterials.ToArray();
        }

        /// <summary>
        /// Each shape's centre is the collider object's world position plus the collider's center
        /// offset.
        /// </summary>
        private BoundingVolume colliderToBoundingVolume(Collider collider)
        {
            SphereCollider sphere = collider as SphereCollider;
            if (sphere != null)
            {
                return new BoundingVolumeSphere(collider.gameObject.transform.position + sphere.center, sphere.radius);
            }

            CapsuleCollider capsule = collider as CapsuleCollider;
            if (capsule != null)
            {
                // A capsule becomes a hemisphere with the same radius and half the capsule height.
                // A height of 6 gives 3.
                return new BoundingHemiSphere(collider.gameObject.transform.position + capsule.center, capsule.radius, (capsule.height * 0.5f));
            }

            BoxCollider box = collider as BoxCollider;
            if (box != null)
            {
                return new BoundingBox(collider.gameObject.transform.position + box.center, box.size);
            }

            throw new System.Exception("Could not find equivalent collider for: " + collider.name);
        }

        public GameObject getModel() { return mModel; }

        public int getIndex() { return mIndex; }

        public int getHarvestedIndex() { return mHarvestedIndex; }

        public int getDiseasedIndex() { return mDiseasedIndex; }

        public int getYoungIndex() { return mYoungIndex; }

        public void setHarvestedIndex(int harvestedIndex) { mHarvestedIndex = harvestedIndex; }

        public void setDiseasedIndex(int diseasedIndex) { mDiseasedIndex = diseasedIndex; }

        public void setYoungIndex(int youngIndex) { mYoungIndex = youngIndex; }

        /// <summary>
        /// Only harvested models fall back to the plain albedo when their own texture is null.
        /// Diseased models return the diseased texture even if it is null. Normal and any other
        /// type use the plain albedo.
        /// </summary>
        public Texture2D getAlbedoTexture(TreeVariation treeVariation)
        {
            switch (mTreeModelType)
            {
                case TreeModelType.Harvested:
                    // The harvested texture is optional, we just use the albedo as fallback
                    if (treeVariation.Harvested != null)
                    {
                        return treeVariation.Harvested;
                    }
                    return treeVariation.Albedo;

                case TreeModelType.Diseased:
                    return treeVariation.Diseased;

                default:
                    return treeVariation.Albedo;
            }
        }

        /// <summary>
        /// Picks billboard textures by the same rules as getAlbedoTexture.
        /// </summary>
        public Texture2D getBillboardAlbedoTexture(TreeVariation treeVariation)
        {
            switch (mTreeModelType)
            {
                case TreeModelType.Harvested:
                    // The harvested texture is optional, we just use the albedo as fallback
                    if (treeVariation.BillboardHarvested != null)
                    {
                        return treeVariation.BillboardHarvested;
                    }
                    return treeVariation.BillboardAlbedo;

                case TreeModelType.Diseased:
                    return treeVariation.BillboardDiseased;

                default:
                    return treeVariation.BillboardAlbedo;
            }
        }

        public BoundingVolume[] getBounds() { return mBounds; }

        public override string ToString()
        {
            return mModel.name;
        }

        /// <summary>
        /// These name checks are case-sensitive substring tests, so "Fronds" materials count as
        /// leaves for tinting.
        /// </summary>
        private bool isLeafMaterial(Material material)
        {
            return material.name.Contains("Leaves") || material.name.Contains("Fronds");
        }

        private bool isBranchMaterial(Material material)
        {
            return material.name.Contains("Branches");
        }

        public Material[] getLeafMaterials() { return mLeafMaterials; }

        public Material[] getBranchMaterials() { return mBranchMaterials; }

        public Material[] getBillboardMaterials() { return mBillboardMaterials; }
    }
}
