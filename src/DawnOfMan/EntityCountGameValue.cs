/*
 * Which entity count is meant; All is zero, the default.
 */
namespace DawnOfMan
{
	public enum EntityCountGameValue
	{
		All,
		HuntedAnimals,
		KilledRaiders,
		ProducedResources,
		BuiltStructures,
		AliveAnimals,
		DeadAnimals,
		PredictedAmount,
		LockedTechs,
		ContinuousAmount
	}
}
