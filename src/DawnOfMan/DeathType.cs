/*
 * Causes a death is put down to; Generic is zero, the default.
 */
namespace DawnOfMan
{
	public enum DeathType
	{
		Generic,
		Killed,
		OldAge,
		Starvation,
		Dehydration,
		Hypothermia,
		Disease,
		Infection,
		Thunder
	}
}
