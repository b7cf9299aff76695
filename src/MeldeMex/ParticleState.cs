/*
 * Three particle states, ordered Running, Stopping, WaitingToDestroy, valued 0 to 2.
 */
namespace MeldeMex
{
	public enum ParticleState
	{
		Running,
		Stopping,
		WaitingToDestroy
	}
}
