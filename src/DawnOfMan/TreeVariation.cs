/*
 * Holds the texture set and tint for one tree look, with model and billboard maps for the normal,
 * harvested and diseased states. onValidate renames the variation from its albedo.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class TreeVariation
	{
		[HideInInspector]
		public string Name;

		[Header("Model textures")]
		public Texture2D Albedo;
		public Texture2D Normal;
		public Texture2D Detail;
        public Texture2D Harvested;
        public Texture2D Diseased;

        [Header("Billboard textures")]
		public Texture2D BillboardAlbedo;
		public Texture2D BillboardNormal;
        public Texture2D BillboardHarvested;
        public Texture2D BillboardDiseased;

		/// <summary>
		/// These fields are private and have no SerializeField, so Unity's serializer skips these
		/// cached textures.
		/// </summary>
		private Texture2D mBillboardTexture;
		private Texture2D mTexture;

        [Header("Parameters")]
        public Color Color = Constants.ColorWhite;

        [Range(0.0f, 1.0f)]
        public float AmbientOcclusionFactor = 1.0f;
        
		public TreeVariation()
		{
		}

        public void onValidate()
        {
            Name = EditorUtil.getCleanName(Albedo);
        }
	}
}
