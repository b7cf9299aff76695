using System;

namespace DawnOfMan
{
	/// <summary>
	/// Names the save state class a class links in as its derived state. A marker only: neither
	/// the Serializer nor the Deserializer reads it.
	/// </summary>
	public class DerivedSaveStateAttribute : Attribute
	{
		public DerivedSaveStateAttribute(Type type)
		{
		}
	}
}
