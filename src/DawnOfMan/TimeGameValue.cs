namespace DawnOfMan
{
	/// <summary>
	/// Time values that scenario conditions read.
	/// </summary>
	public enum TimeGameValue
	{
		GameTime,
		RealTime,
		EraRealTime,
		GoalsCompletedTime,
		EventTriggeredTime,
		PrimalVisionTime,
		MessageTime
	}
}
