/*
 * Wraps a BeingIntCounter for a team and being type in a StringCounter with single-digit spacing
 * turned on.
 */
using MeldeMex;

namespace DawnOfMan {

    public class BeingCounter : StringCounter {
        /// <summary>
        /// With no team given, the player's team is counted.
        /// </summary>
        public BeingCounter(BeingType beingType) : base(new BeingIntCounter(Team.Player,beingType),true) {}
        public BeingCounter(Team team,BeingType beingType) : base(new BeingIntCounter(team,beingType),true) {}
    }
}
