namespace DawnOfMan
{
	/// <summary>
	/// Count means "unset".
	/// </summary>
	public enum ComparisonType
	{
		Less,
		LessOrEquals,
		Equals,
		GreaterOrEquals,
		Greater,
		Count
	}
}
