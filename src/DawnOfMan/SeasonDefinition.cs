/*
 * Plain data holder for one season's settings, with defaults for wind, precipitation, temperature
 * range, fauna and fish.
 */
namespace DawnOfMan
{
    public class SeasonDefinition
    {
        public string Id;
        public string SetupId;
        public string SnowSetupId;
        public float Duration;
        public float WindyChance = 0.5f;
        public float VeryWindyChance = 0f;
        public float PrecipitationChance = 0f;
        public float MinTemperature = 0f;
        public float MaxTemperature = 20f;
        public bool ReducedFauna = false;
        public float FishBoost = 0f;
        /// <summary>
        /// Returns Id unchanged, so an unset Id gives null.
        /// </summary>
        public override string ToString() => Id;
    }
}
