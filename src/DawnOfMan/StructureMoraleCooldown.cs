/*
 * Counts down a per-structure-type cooldown, seeded from the type's morale restore cooldown, and
 * saves its state in condensed form. update reports expiry and keeps counting below zero: from 10
 * with steps of 4 it reads 6, 2 and then -2, returning true only on the last.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class StructureMoraleCooldown : SelfSerializable
    {
        private class State
        {
            public EntityTypeRef<StructureType> StructureType;
            public float Cooldown = 0;
        }

        private State mState = new State();

        /// <summary>
        /// Leaves StructureType unset and Cooldown at 0 until deserialize fills the state.
        /// </summary>
        public StructureMoraleCooldown()
        {

        }

        public StructureMoraleCooldown(StructureType structureType)
        {
            mState.StructureType = new EntityTypeRef<StructureType>(structureType);
            mState.Cooldown = structureType.getMoraleRestoreCooldown();
        }

        public bool update(float timeStep)
        {
            mState.Cooldown -= timeStep;

            return mState.Cooldown <= 0;
        }

        public StructureType getStructureType()
        {
            return mState.StructureType.Value;
        }

        public float getCooldown()
        {
            return mState.Cooldown;
        }


        #region Serialization
        public void serialize(MeldeMex.Serializer serializer, MeldeMex.SerializerState serializerState)
        {
            serializer.serializeCondensed(mState, serializerState);
        }

        public void deserialize(MeldeMex.Deserializer deserializer, MeldeMex.DeserializerState deserializerState)
        {
            deserializer.deserializeCondensed(mState, deserializerState);
        }
        #endregion
    }
}
