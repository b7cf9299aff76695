using System;

namespace DawnOfMan
{
	/// <summary>
	/// Base of the game's own errors, such as ScenarioDefinitionError.
	/// </summary>
	public class Error : Exception
	{
		public Error(string message) : base(message)
		{
		}
	}
}
