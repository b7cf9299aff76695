/*
 * Gathering data for a tree: production mode, primary and bonus resource strings, season, tech and
 * bonus chance. TreeParameters' comparer sorts prototypes by ProductionMode and ProducedResources.
 */
using System;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class GameplayParameters
	{
		public ProductionMode ProductionMode;

        [Tooltip("Format: resource1 amount1, resource2 amount2")]
        public String ProducedResources;
		public string BonusResources;

        [Tooltip("When is this tree available for gathering")]
		public String SeasonalAvailability;
		public String CollectionTech;
		public float BonusResourcesChance = 0.0f;

		public GameplayParameters()
		{
		}
	}
}
