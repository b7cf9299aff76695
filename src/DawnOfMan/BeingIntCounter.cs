/*
 * Supplies the number of living beings of one type on one team, asking EntityManager again on
 * every getCount call.
 */
using MeldeMex;

namespace DawnOfMan {

    public class BeingIntCounter : IntCounter {
        private BeingType mBeingType;
        private Team mTeam;
        
        public BeingIntCounter(Team team,BeingType beingType) {
            mBeingType = beingType;
            mTeam = team;
        }

        public int getCount() {
            return EntityManager.CurrentInstance.getAliveBeingCount(mTeam,mBeingType);
        }
    }
}
