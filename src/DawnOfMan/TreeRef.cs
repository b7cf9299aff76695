/*
 * Identifies one tree instance by its chunk and instance indices, and keeps the prototype index
 * and position beside them in a private SaveState. serialize and deserialize pass that SaveState
 * whole to the MeldeMex serializer. Display name, id, action progress and selection radius are not
 * stored; they are looked up through the current TerrainManager singleton, so those calls need one
 * to exist.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class TreeRef : TerrainRef, SelfSerializable
	{
		private SaveState mSaveState = new SaveState();

		public TreeRef()
		{
		}

		public TreeRef( int prototypeIndex, Vector3 position, Vector2i chunkIndex, int instanceIndex)
		{
			mSaveState.PrototypeIndex = prototypeIndex;
			mSaveState.Position = position;
			mSaveState.ChunkIndex = chunkIndex;
			mSaveState.InstanceIndex = instanceIndex;
		}

		public override bool isEquivalent(TerrainRef terrainEntity)
		{
			TreeRef treeRefInstance = terrainEntity as TreeRef;
			if (null != treeRefInstance)
			{
				// Only the chunk and instance indices decide equivalence; prototype and position
				// are ignored, and any argument that is not a TreeRef gives false.
				return treeRefInstance.getChunkIndex() == mSaveState.ChunkIndex && treeRefInstance.getInstanceIndex() == mSaveState.InstanceIndex;
			}

			return false;
		}

		public int getTreePrototypeIndex()
		{
			return mSaveState.PrototypeIndex;
		}

		public override Vector3 getPosition()
		{
			return mSaveState.Position;
		}

		public int getInstanceIndex()
		{
			return mSaveState.InstanceIndex;
		}

		public Vector2i getChunkIndex()
		{
			return mSaveState.ChunkIndex;
		}

		public override void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public override string getName()
		{
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			TreePrototypeParameters treeParameters = terrainManager.getTreePrototype(this);
			// getName and getId use the same lowered prototype name, and getName prefixes it with
			// "tree_" to form the StringList key.
			return StringList.get("tree_" + Util.camelCaseToLowerCase(treeParameters.Name));
		}

		public string getId()
		{
			TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
			TreePrototypeParameters treeParameters = terrainManager.getTreePrototype(this);
			return Util.camelCaseToLowerCase(treeParameters.Name);
		}

        public float getActionProgress()
        {
            return TransientSingleton<TerrainManager>.CurrentInstance.treeActionProgress(this);
        }

		public override string ToString()
		{
			return getName() + "(" + mSaveState.PrototypeIndex + ") (instance: " + mSaveState.InstanceIndex + ")";
		}

        public override float getSelectionRadius()
        {
			TreeModel model = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(getTreePrototypeIndex());
			var boundingVolumes = model.getBounds();
			float max = 0.0f;
			for (int i = 0; i < boundingVolumes.Length; ++i)
			{
				// Uses half of the widest bounding volume as the radius.
				max = Mathf.Max(boundingVolumes[i].getSize().x * 0.5f, max);
			}

            // The clamp keeps the result between 1 and 2: widths of 1.2 and 5 give 2.5, which is
            // clamped to 2, while no bounds leaves 0, which is raised to 1.
            return Mathf.Clamp(max, 1.0f, 2.0f); 
        }

        public override bool isDestroyed()
        {
            // A tree is never reported as destroyed through this reference.
            return false;
        }

        private class SaveState
		{
			public int PrototypeIndex;
			public Vector3 Position;
			public Vector2i ChunkIndex;
			public int InstanceIndex;
		}
	}
}
