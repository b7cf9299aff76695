/*
 * Scenario action that, when run, asks the current MarkerManager to clear its UI markers and reads
 * no configuration.
 */
using DawnOfMan;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionClearUiMarkers : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<MarkerManager>.CurrentInstance.clearUiMarkers();
        }
    }
}
