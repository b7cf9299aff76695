/*
 * Scenario action that, when run, asks the current MarkerManager to clear its location markers and
 * reads no configuration.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionClearLocationMarkers : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<MarkerManager>.CurrentInstance.clearLocationMarkers();
        }
    }
}
