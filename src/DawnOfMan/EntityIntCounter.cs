/*
 * Counts the entities of one type within one team's entity set, re-reading EntityManager on each
 * getCount call; the team defaults to the player.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {

    public class EntityIntCounter : IntCounter {
        private EntityType mEntityType;
        private Team mTeam = Team.Player;

        public EntityIntCounter(EntityType entityType) {
            mEntityType = entityType;
        }

        public EntityIntCounter(Team team,EntityType entityType) {
            mEntityType = entityType;
            mTeam = team;
        }

        public int getCount() {
            List <Entity> entities = EntityManager.CurrentInstance.getTeamEntities(mTeam).getTypeEntities(mEntityType);
            // A type with no entity list yields null, which is reported as a count of zero.
            if(entities != null) {
                return entities.Count;
            }
            return 0;
        }
    }
}
