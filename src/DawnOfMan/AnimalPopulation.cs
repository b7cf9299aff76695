/*
 * Holds a min/max population for one animal type, plus optional multipliers indexed by era.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class AnimalPopulation
	{
		public EntityTypeRef<AnimalType> AnimalType;
		public int Min;
		public int Max;
		public float[] EraFactors;

		public AnimalPopulation()
		{

		}

		public AnimalPopulation(AnimalType animalType, int min, int max, float[] eraFactors)
		{
			this.AnimalType = new EntityTypeRef<AnimalType>(animalType);
			Min = min;
			Max = max;
			EraFactors = eraFactors;
		}

		/// <summary>
		/// Returns 1 when EraFactors is null or has no slot for the era, e.g. three factors with
		/// era 3 gives 1.
		/// </summary>
		public float getEraFactor(Era era)
		{
			if(EraFactors != null && EraFactors.Length > (int)era)
				return EraFactors[(int)era];
			return 1f;
		}
	}
}
