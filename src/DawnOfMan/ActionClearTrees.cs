/*
 * Scenario action that removes trees within a circle. The circle comes from a private State object
 * that deserialize fills and run reads. Position is a 2D map coordinate whose y is used as the
 * world z.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionClearTrees : ScenarioAction
    {
        private class State
        {
            /// <summary>
            /// Default radius of the cleared circle, used unless deserialization supplies another
            /// value.
            /// </summary>
            public float Radius = 30f;
            public Vector2 Position = Constants.Vector2Zero;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            Vector3 pos;
            // A zero Position counts as unset, so the circle is centred on the settlement start
            // location. Any other value, such as (120, 80), becomes world (120, 0, 80) passed
            // through floorPosition.
            if (mState.Position == Constants.Vector2Zero)
                pos = TransientSingleton<SettlementManager>.CurrentInstance.getStartLocation();
            else
                pos = GameUtil.floorPosition(new Vector3(mState.Position.x, 0f, mState.Position.y));
            TransientSingleton<TerrainManager>.CurrentInstance.removeTrees(pos, mState.Radius);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
