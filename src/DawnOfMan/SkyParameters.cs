/*
 * Holds an array of sky prototypes; onValidate asks each one to refresh its name from its texture.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class SkyParameters
	{
		public SkyPrototypeParameters[] Skies;

		public SkyParameters()
		{
		}

		public void onValidate()
		{
			foreach (SkyPrototypeParameters sky in Skies)
			{
				sky.onValidate();
			}
		}
	}
}
