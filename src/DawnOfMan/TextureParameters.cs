/*
 * One terrain texture, made of albedo and normal maps, a metallic value and a tiling, with the
 * hidden Name refreshed from the albedo on onValidate.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class TextureParameters
	{
		[HideInInspector] public String Name;

		public Texture2D Albedo;
		public Texture2D Normal;

		[Range(0.0f, 1.0f)] public float Metallic = 0.0f;
		[Range(1.0f, 64.0f)] public float Tiling = 16.0f;

		public TextureParameters()
		{
		}

		public void onValidate()
		{
			Name = EditorUtil.getCleanName(Albedo);
		}
	}
}
