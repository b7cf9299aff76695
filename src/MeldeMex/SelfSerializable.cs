namespace MeldeMex
{
	/// <summary>
	/// A class that writes and reads its own XML instead of the Serializer's field-by-field way.
	/// </summary>
	public interface SelfSerializable
	{
		void serialize(Serializer serializer, SerializerState serializerState);

		void deserialize(Deserializer deserializer, DeserializerState deserializerState);
	}
}
