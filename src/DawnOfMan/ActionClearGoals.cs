/*
 * Scenario action whose run clears goals through the current GoalManager.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class ActionClearGoals : ScenarioAction
	{
        public override void run(Scenario scenario)
		{
			TransientSingleton<GoalManager>.CurrentInstance.clearGoals();
		}
	}
	
}
