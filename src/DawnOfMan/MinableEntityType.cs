/*
 * Sets name and id from constructor arguments and reports separate-outline selection.
 */
using UnityEngine;

namespace DawnOfMan
{
	public class MinableEntityType : PhysicalEntityType
	{
		public MinableEntityType(string name, string id, Material selectionMaterial)
		{
			mName = name;
			mId = id;
		}

		public override SelectionMode getSelectionMode() { return SelectionMode.SeparateOutline; }
	}
}
