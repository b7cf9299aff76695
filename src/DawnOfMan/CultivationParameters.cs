/*
 * Plain serializable data for cultivating a plant: a tech, a season, a cultivable flag, a spacing
 * multiplier and a disease resistance.
 */
using System;

namespace DawnOfMan
{
	[Serializable]
	public class CultivationParameters
	{
		public String CultivationTech;
		public String PlantingSeason;
		public bool CanBeCultivated = false;
		public int SpacingMultiplier = 1;
		public float DiseaseResistance = 0.0f;
		public CultivationParameters()
		{
		}
	}
}
