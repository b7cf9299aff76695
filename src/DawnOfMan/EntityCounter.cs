/*
 * Wraps an EntityIntCounter in a StringCounter with single-digit spacing; without a team argument,
 * the counter's player-team default applies.
 */
using MeldeMex;

namespace DawnOfMan {

    public class EntityCounter : StringCounter {
        public EntityCounter(EntityType entityType) : base(new EntityIntCounter(entityType),true) {}
        public EntityCounter(Team team,EntityType entityType) : base(new EntityIntCounter(team,entityType),true) {}
    }
}
