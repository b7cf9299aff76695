/*
 * Supplies the count of built entities of one buildable type for one team, queried from
 * EntityManager each time getCount is called.
 */
using MeldeMex;

namespace DawnOfMan {

    public class BuildableIntCounter : IntCounter {
        private BuildableType mBuildableType;
        private Team mTeam;
        
        public BuildableIntCounter(Team team,BuildableType buildableType) {
            mBuildableType = buildableType;
            mTeam = team;
        }

        public int getCount() {
            return EntityManager.CurrentInstance.getBuiltEntityCount(mTeam,mBuildableType);
        }
    }
}
