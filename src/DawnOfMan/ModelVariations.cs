/*
 * A set of interchangeable prefabs whose hidden Name is taken from the first variation; an empty
 * array leaves Name unchanged.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{	
	[Serializable]
	public class ModelVariations
	{
		[HideInInspector] 
		public string Name;
		public GameObject[] Variations;

		public ModelVariations()
		{
		}

		public void onValidate()
		{
			if( Variations.Length > 0 )
			{
				Name = MeldeMex.EditorUtil.getCleanName(Variations[0]);
			}
		}
	}
}
