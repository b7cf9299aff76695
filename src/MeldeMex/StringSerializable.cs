namespace MeldeMex
{
	/// <summary>
	/// A value saved as one attribute string; implementors need a parameterless constructor.
	/// </summary>
	public interface StringSerializable
	{
		string toString();

		void fromString(string value);
	}
}
