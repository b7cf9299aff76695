/*
 * Holds the visual setups and a shadow strength; onValidate forwards to each setup and does
 * nothing when Setups is null.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class VisualParameters
	{
		public VisualSetup[] Setups;
        [Range(0.0f, 1.0f)] public float ShadowStrenght = 0.5f;

		public VisualParameters()
		{
		}

		public void onValidate()
		{
			if (Setups != null)
			{
				foreach (VisualSetup setup in Setups)
				{
                    setup.onValidate();
				}
			}
		}
	}
}
