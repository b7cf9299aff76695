/*
 * Plain data for the initial weather, wind, visual setup id and season id, with Sunny and Calm as
 * defaults.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class StartingConditions
    {
        public Weather Weather = Weather.Sunny;
        public Wind Wind = Wind.Calm;
        public string VisualSetupId = null;
        public string SeasonId = null;
    }
}
