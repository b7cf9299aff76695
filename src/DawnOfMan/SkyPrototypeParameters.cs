/*
 * One sky option made of a texture and a color, with the hidden Name rebuilt from the texture on
 * every onValidate.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class SkyPrototypeParameters
	{
		[HideInInspector] public String Name;
		public Texture2D Texture;
		public Color Color;

		public SkyPrototypeParameters()
		{
		}

		public void onValidate()
		{
			Name = EditorUtil.getCleanName(Texture);
		}
	}
}
