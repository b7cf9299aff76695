namespace MeldeMex
{
	/// <summary>
	/// How particle simulation follows the game speed (see ParticleManager).
	/// </summary>
	public enum ParticleTimeScale
	{
		None,
		Partial,
		Full
	}
}
