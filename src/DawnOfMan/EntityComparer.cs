/*
 * Compares two entities by distance so that lists can be sorted nearest first. `distance` measures
 * from the stored position. `villageDistance` measures from the storage structure nearest to that
 * position, or from the nearest regular structure if there is no storage.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class EntityComparer
	{
		private Vector3 mPosition;
		
		public EntityComparer(Vector3 position)
		{
			mPosition = position;
		}
			
		public int villageDistance(TerrainRef a, TerrainRef b)
		{
			Structure referenceStructure = EntityManager.CurrentInstance.findNearestStructure(mPosition, EntityFlags.Storage);
			if(referenceStructure == null) referenceStructure = EntityManager.CurrentInstance.findNearestRegularStructure(mPosition);
			// With no structure at all, every pair compares equal and the order is left unchanged.
			if(referenceStructure != null)
			{
				// Scaling by 100 before rounding keeps centimetre differences. For example,
				// distances of 2.345 and 2.341 become 235 and 234, so the result is 1 rather than
				// 0.
				int daInt = Mathf.RoundToInt(100.0f * Vector3.Distance(referenceStructure.getPosition(), a.getPosition()));
				int dbInt = Mathf.RoundToInt(100.0f * Vector3.Distance(referenceStructure.getPosition(), b.getPosition()));
				return daInt - dbInt;
			}
			return 0;
		}		

		public int distance(PhysicalEntity a, PhysicalEntity b)
		{
			int daInt = Mathf.RoundToInt(100.0f * Vector3.Distance(mPosition, a.getPosition()));
			int dbInt = Mathf.RoundToInt(100.0f * Vector3.Distance(mPosition, b.getPosition()));
			return daInt - dbInt;
		}
	}
}
