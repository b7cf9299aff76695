/*
 * Three tension levels in rising order; None is zero, the default.
 */
namespace DawnOfMan
{
	public enum CombatState
	{
		None,
		Tension,
		ExtremeTension
	}
}
