/*
 * Plant entity type built from a terrain tree prototype instead of a definition file. The
 * constructor takes an id and a prototype index, fetches that prototype from the current
 * TerrainManager and copies its localized name and icon, so a TerrainManager must be current at
 * construction. The help topic id uses the same lower-case prototype name as
 * getPlantEntityTypeName, without the "plant_" prefix.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class PlantType : PhysicalEntityType
    {
        private int mTreePrototypeIndex;
        private TreePrototypeParameters mTreePrototypeParameters;

        public PlantType(string id, int treePrototypeIndex)
        {
            mId = id;
            mTreePrototypeIndex = treePrototypeIndex;
            TreePrototypeParameters treePrototype = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(treePrototypeIndex);
            mName = treePrototype.getLocalizedName();
            mTreePrototypeParameters = treePrototype;
            mIcon = treePrototype.getIcon();
        }

        public static string getPlantEntityTypeName(TreePrototypeParameters treePrototypeParameters)
        {
            return "plant_" + Util.camelCaseToLowerCase(treePrototypeParameters.Name);
        }

        public TreePrototypeParameters getTreePrototypeParameters()
        {
            return mTreePrototypeParameters;
        }

        public override string getHelpTopicId()
        {
            return Util.camelCaseToLowerCase(mTreePrototypeParameters.Name);
        }

        public int getTreePrototypeIndex()
        {
            return mTreePrototypeIndex;
        }
    }
}
