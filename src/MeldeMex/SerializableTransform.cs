/*
 * Holds a position and rotation that can be copied to or from a Unity Transform. Both values
 * travel as attributes of one element through serializeCondensed and deserializeCondensed on a
 * private state object, whose public field names become the attribute names.
 */
namespace MeldeMex {
	using UnityEngine;

	public class SerializableTransform : SelfSerializable {
		/// <summary>
		/// A class, so deserializeCondensed's SetValue writes into this very instance.
		/// </summary>
		private TransformState mState = new TransformState();

		public SerializableTransform() {}

		public SerializableTransform(Vector3 position) {
			mState.Position = position;
		}

		public SerializableTransform(Vector3 position, Quaternion rotation) {
			mState.Position = position;
			mState.Rotation = rotation;
		}

		/// <summary>
		/// Sets world-space position and rotation.
		/// </summary>
		public void copyTo(Transform transform) {
			transform.position = mState.Position;
			transform.rotation = mState.Rotation;
		}

		public void copyFrom(Transform transform) {
			mState.Position = transform.position;
			mState.Rotation = transform.rotation;
		}

		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serializeCondensed(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserializeCondensed(mState, deserializerState);
		}

		public Vector3 getPosition() {
			return mState.Position;
		}

		public Quaternion getRotation() {
			return mState.Rotation;
		}

		public void setPosition(Vector3 position) {
			mState.Position = position;
		}

		private class TransformState {
			public Vector3 Position;
			public Quaternion Rotation;
		}
	}
}
