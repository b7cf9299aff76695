/*
 * Converts a Unity TreeInstance, together with its chunk coordinate and index, into a serializable
 * form and rebuilds trees from it later. The constructor copies the tree fields into a private
 * State, serialize and deserialize pass that State to the condensed serializer, and createInstance
 * builds a new TreeInstance from it. The chunk and index are kept with the tree but are not part
 * of a TreeInstance. The static equals compares two TreeInstances field by field.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    //*****************************************************************************************
    //
    //*****************************************************************************************

    public class SerializableTreeInstance : SelfSerializable
    {
        //*****************************************************************************************
        //
        //*****************************************************************************************

        State mState = new State();

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public SerializableTreeInstance()
        {
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public SerializableTreeInstance(TreeInstance treeInstance, Vector2i chunkIndex, int index)
        {
            // Width and height scale are packed into one Vector2, with x as width and y as height,
            // and createInstance unpacks them the same way.
            mState.PrototypeIndex = treeInstance.prototypeIndex;
            mState.Scale.y = treeInstance.heightScale;
            mState.Scale.x = treeInstance.widthScale;
            mState.Color = treeInstance.color;
            mState.Position = treeInstance.position;
            mState.Rotation = treeInstance.rotation;
            // The index and chunk are only kept for the getters; createInstance does not use them.
            mState.Index = index;
            mState.ChunkIndex = chunkIndex;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public TreeInstance createInstance()
        {
            // TreeInstance is a struct, so each call returns a fresh value, and changing it leaves
            // the stored state untouched.
            var treeInstance = new TreeInstance();
            treeInstance.prototypeIndex = mState.PrototypeIndex;
            treeInstance.heightScale = mState.Scale.y;
            treeInstance.widthScale = mState.Scale.x;
            treeInstance.rotation = mState.Rotation;
            treeInstance.position = mState.Position;
            treeInstance.color = mState.Color;
            return treeInstance;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public int getIndex()
        {
            return mState.Index;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public Vector2i getChunkIndex()
        {
            return mState.ChunkIndex;
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            // Only mState is passed to the serializer, so any data kept outside State is not
            // persisted.
            serializer.serializeCondensed(mState, serializerState);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            // Fills the existing mState, so an object made with the parameterless constructor gets
            // its content here.
            deserializer.deserializeCondensed(mState, deserializerState);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        public static bool equals(TreeInstance a, TreeInstance b)
        {
            // Position uses Unity's Vector3 equality, which tolerates tiny differences, while
            // rotation, the scales and each color channel must match exactly. Chunk and index take
            // no part in the comparison.
            return (a.prototypeIndex == b.prototypeIndex &&
                a.position == b.position &&
                a.rotation == b.rotation &&
                a.color.r == b.color.r &&
                a.color.g == b.color.g &&
                a.color.b == b.color.b &&
                a.color.a == b.color.a &&
                a.widthScale == b.widthScale &&
                a.heightScale == b.heightScale);
        }

        //*****************************************************************************************
        //
        //*****************************************************************************************

        class State
        {
            //*****************************************************************************************
            //
            //*****************************************************************************************

            public int PrototypeIndex;
            /// <summary>
            /// x holds width scale and y holds height scale.
            /// </summary>
            public Vector2 Scale;
            public Vector3 Position;
            /// <summary>
            /// The color uses 8 bits per channel, the same type TreeInstance.color has.
            /// </summary>
            public Color32 Color;
            public float Rotation;
            public Vector2i ChunkIndex;
            public int Index; //< For debug purposes
        }
    }
}
