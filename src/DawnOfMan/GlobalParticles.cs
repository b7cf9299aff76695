namespace DawnOfMan
{
	/// <summary>
	/// Particles loaded by GlobalResources from Main/Particles; NumParticles stays last and also
	/// means "none".
	/// </summary>
	public enum GlobalParticles
	{
		Blizzard,
		BloodSpray,
		BloodSprayLarge,
		DebrisGeneric,
		StructureImpact,
		WaterRipples,
		NumParticles
	}
}
