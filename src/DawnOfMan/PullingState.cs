/*
 * Two states, Idle and Moving; Idle is the zero default.
 */
namespace DawnOfMan
{
	public enum PullingState
	{
		Idle,
		Moving
	}
}
