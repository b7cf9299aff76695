using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class TreePrototypeParameters
	{
		public string Name;
		public GameObject Prefab;
		public GameObject YoungPrefab;
		public Texture2D Icon;
        private Texture2D mRescaledIcon;
		public TreeVariation[] Variations;
		public CultivationParameters CultivationParameters;
		public GameplayParameters GameplayParameters;
		public GameplayParameters SecondaryGameplayParameters;
		public bool PlaceInWorld = true;					// If true, we are going to place this tree in the game world
        public bool PlaceInMargins = true;                  // If true, we are going to place this tree in the out of bounds area around the island
        
        [Range(0.01f, 1.0f)]
		public float Amount = 1.0f;                         // How dense should this species be
		public FloatRange AltitudeRange = new FloatRange( 0, 1 );		// The altitude range at which this tree grows
		public FloatRange GradientRange = new FloatRange( 0, 1 );		    // The gradient range at which this tree grows

        public IntRange ClumpSize = new IntRange(1, 1);		        // How many trees per cluster at most
        public int UiOrder = 0;

		public TreePrototypeParameters()
		{
		}

        public void onValidate()
        {
            // Throws if Variations is null, because there is no null check unlike
            // TreeParameters.onValidate.
            foreach (TreeVariation variation in Variations)
            {
                variation.onValidate();
            }
        }

        /// <summary>
        /// Sorts by ascending UiOrder; the subtraction is fine for small order values but could
        /// overflow near the int limits.
        /// </summary>
        public static int compare(TreePrototypeParameters a, TreePrototypeParameters b)
        {
            return a.UiOrder - b.UiOrder;
        }

        public string getLocalizedName()
        {
            // The localisation key is "tree_" plus the lower-cased name, so renaming a prototype
            // changes its key.
            return StringList.get("tree_" + Util.camelCaseToLowerCase(Name));
        }

        public Texture2D getIcon()
        {
            // The rescaled icon is built on first request and reused after that, so later changes
            // to Icon are not picked up.
            if( mRescaledIcon == null )
            {
				mRescaledIcon = Util.rescaleIcon( Icon );
            }

            return mRescaledIcon;
        }
	}
}
