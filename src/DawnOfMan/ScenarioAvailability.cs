/*
 * Whether a scenario can be played now or only soon.
 */
namespace DawnOfMan
{
	public enum ScenarioAvailability
	{
		Now,
		Soon
	}
}
