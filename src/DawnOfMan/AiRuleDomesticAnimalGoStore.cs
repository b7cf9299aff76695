/*
 * Keeps an adult draught animal of team 0 with exactly one attachment near the nearest storage
 * structure. It walks back when it is farther than the store's half size plus 5, or when its
 * navigation node has the Water flag. Arrival just idles.
 */
using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleDomesticAnimalGoStore : AiRule
    {
        public AiRuleDomesticAnimalGoStore()
        {
        }

        public override bool run(Being being)
        {
            if (being.getTeam() == 0)
            {
                if (being.getAge() >= Age.Adult)
                {
                    if (being.hasAnyFlag(EntityFlags.Draught) && being.getAttachmentCount() == 1)
                    {
                        Structure nearestStore = EntityManager.CurrentInstance.findNearestRegularStructure(being, EntityFlags.Storage);
                        if (nearestStore != null)
                        {
                            // For example, a half size of 3 gives a trigger distance of 8. The
                            // walk targets the half size plus 2 to 4, which is 5 to 7 and so
                            // inside that 8.
                            float goDistance = nearestStore.getMaxHalfSize() + 5.0f;
                            if (nearestStore.flatDistance(being) > goDistance || EntityManager.CurrentInstance.getNavigationGraph().getNode(being.getPosition()).hasAnyFlag(NodeFlags.Water))
                            {
                                being.goTo(nearestStore, nearestStore.getMaxHalfSize() + RandomGenerator.Instance.range(2, 4), this);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        override public void onTarget(Being being)
        {
            being.setIdle(AnimationType.Count);
        }
    }
}
