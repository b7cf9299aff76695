/*
 * An entity type whose constructor sets only its name, and whose selection mode is always Arrow.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class DetailEntityType : PhysicalEntityType
    {
        public DetailEntityType(string name)
        {
            mName = name;
        }

        public  override        SelectionMode   getSelectionMode()
        {
            return SelectionMode.Arrow;
        }
    }
}
