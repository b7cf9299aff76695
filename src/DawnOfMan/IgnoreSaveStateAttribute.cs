using System;

namespace DawnOfMan
{
	/// <summary>
	/// A marker only: neither the Serializer nor the Deserializer reads it.
	/// </summary>
	public class IgnoreSaveStateAttribute : Attribute
	{
	}
}
