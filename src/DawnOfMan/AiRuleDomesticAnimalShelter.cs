/*
 * Sends a team 0 domestic animal that eats plants and has no attachments into the nearest
 * available shelter. This happens when the animal has to shelter or an alert is on, unless a
 * slaughter task targets it. onTarget enters the sheltering state if the structure still
 * qualifies, and otherwise idles.
 */
using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleDomesticAnimalShelter : AiRule
    {
        public AiRuleDomesticAnimalShelter()
        {
        }

        public override bool run(Being being)
        {
            Animal animal = (Animal)being;
            if (animal.getTeam() == 0)
            {
                if (animal.hasAnyFlag(EntityFlags.Domestic) && animal.getAnimalType().canEatPlants() && animal.getAttachmentCount() == 0)
                {
                    if (animal.hasToShelter() || SettlementManager.CurrentInstance.getAlertLevel() != AlertLevel.NoAlert)
                    {
                        if (!TaskManager.CurrentInstance.anyTasksTargeting<TaskSlaughter>(animal)) // Killing stuff for food shouldnt be interrupted
                        {
                            Structure store = EntityManager.CurrentInstance.findNearestAvailableShelter(animal, animal.getAnimalType());
                            if (store != null)
                            {
                                // All attachments are released before the move is issued.
                                animal.detachAll();
                                // During an alert the animal sprints with a stopping range of 1;
                                // otherwise it uses a plain goTo.
                                if (SettlementManager.CurrentInstance.getAlertLevel() != AlertLevel.NoAlert)
                                {
                                    animal.actionTo(store, 1, float.MaxValue, this, MoveFlags.Sprint);
                                }
                                else
                                {
                                    animal.goTo(store, this);
                                }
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
            Structure targetStructure = (Structure)being.getTargetEntity();
            // The shelter is rechecked on arrival for being operational and able to store this
            // type, since either can change while the animal walks.
            if (targetStructure != null && targetStructure.isOperational() && targetStructure.canStoreEntity(being.getPhysicalEntityType()))
            {
                being.setState(BeingStateAnimalSheltering.create(targetStructure));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
