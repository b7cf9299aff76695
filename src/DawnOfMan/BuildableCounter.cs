/*
 * Wraps a BuildableIntCounter in a StringCounter with single-digit spacing on; the one-argument
 * constructor counts for the player's team.
 */
using MeldeMex;

namespace DawnOfMan {

    public class BuildableCounter : StringCounter {
        public BuildableCounter(BuildableType buildableType) : base(new BuildableIntCounter(Team.Player,buildableType),true) {}
        public BuildableCounter(Team team,BuildableType buildableType) : base(new BuildableIntCounter(team,buildableType),true) {}
    }
}
