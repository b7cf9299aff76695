/*
 * Three reasons an event is handled; InitGame is zero, the default.
 */
namespace DawnOfMan
{
	public enum EventReason
	{
		InitGame,
		NewGame,
		Update
	}
}
