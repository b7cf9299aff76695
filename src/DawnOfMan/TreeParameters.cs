using UnityEngine;
using MeldeMex;
using System;

namespace DawnOfMan
{
	[Serializable]
	public class TreeParameters
	{
		[Range(0.0f, 1.0f)] public float Amount;             				// How many trees are there in our terrain (0 - 1 where 1 means the normal, 0 means none)
		[Range(0.0f, 20.0f)] public float Spread;              				// How far from each other do we spread trees (0 - 20)
		[Range(0.0f, 0.9f)] public float ScaleVariance;       				// Tree prototypes have scale randomization

		public TreePrototypeParameters[] TreePrototypes;          			// Prototypes of trees

		/// <summary>
		/// Sentinel value for "no tree"; valid indices start at zero.
		/// </summary>
		public const int InvalidTreeIndex = -1;

		public TreeParameters()
		{
		}

		public void setDefaults() {
			Amount = 0.5f;
			Spread = 10.0f;
			ScaleVariance = 0.2f;
		}

        public void onValidate()
        {
            // Only this list is null-checked; the other onValidate loops assume their arrays
            // exist.
            if (TreePrototypes != null)
            {
                foreach (TreePrototypeParameters prototype in TreePrototypes)
                {
                    prototype.onValidate();
                }
            }
        }

        public void arrange()
        {
            // This reorders the prototypes in place, so indices taken before arrange() point to
            // different prototypes afterwards.
            System.Array.Sort(TreePrototypes, treeComparer);
        }

		private int treeComparer(TreePrototypeParameters a, TreePrototypeParameters b)
		{
            // Happens when arranging the tree parameters. Placed ones should be first. Then, the ones that are used for aiding gameplay. Then in alphabetical order
            if (a.PlaceInWorld && !b.PlaceInWorld) { return -1; }
            if (b.PlaceInWorld && !a.PlaceInWorld) { return 1; }
            // Higher enum values sort earlier because b is subtracted from a's counterpart in
            // reverse.
            if (a.GameplayParameters.ProductionMode != b.GameplayParameters.ProductionMode) { return (int)b.GameplayParameters.ProductionMode - (int)a.GameplayParameters.ProductionMode; }
            if (a.SecondaryGameplayParameters.ProductionMode != b.SecondaryGameplayParameters.ProductionMode) { return (int)b.SecondaryGameplayParameters.ProductionMode - (int)a.SecondaryGameplayParameters.ProductionMode; }
            // Both parameter objects and their resource strings must be non-null, because
            // CompareTo is called on a.
            if (a.GameplayParameters.ProducedResources != b.GameplayParameters.ProducedResources) { return a.GameplayParameters.ProducedResources.CompareTo(b.GameplayParameters.ProducedResources); }
            if (a.SecondaryGameplayParameters.ProducedResources != b.SecondaryGameplayParameters.ProducedResources) { return a.SecondaryGameplayParameters.ProducedResources.CompareTo(b.SecondaryGameplayParameters.ProducedResources); }

            return a.Name.CompareTo(b.Name);
		}
	}
}
