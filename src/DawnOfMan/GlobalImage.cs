namespace DawnOfMan
{
	/// <summary>
	/// Images loaded by GlobalResources from Main/Images; NumGlobalImages stays last.
	/// </summary>
	public enum GlobalImage
	{
		GameLogo,
		NumGlobalImages
	}
}
