/*
 * Abstract handle to an object on the terrain that can be named, positioned, compared, serialized
 * and checked for destruction. ToString shows the name, and the selection radius is 1 unless a
 * subclass overrides it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class TerrainRef : SelfSerializable
    {
        public abstract string getName();

        public abstract bool isEquivalent(TerrainRef terrainRef);

		public abstract Vector3 getPosition();
        public virtual float getSelectionRadius()
        {
            return 1.0f;
        }

        public abstract void serialize(Serializer serializer, SerializerState serializerState);

        public abstract void deserialize(Deserializer deserializer, DeserializerState deserializerState);

        public abstract bool isDestroyed();

		public override string ToString()
        {
            return getName();
        }
    }
}
