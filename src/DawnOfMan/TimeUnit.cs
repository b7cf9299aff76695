/*
 * Units for time values; Seconds is the zero default.
 */
namespace DawnOfMan
{
	public enum TimeUnit
	{
		Seconds,
		Minutes,
		GameYear
	}
}
