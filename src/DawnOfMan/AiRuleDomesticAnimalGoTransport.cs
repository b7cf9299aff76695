/*
 * Sends a draught animal with nothing attached to the nearest unpowered transport. On arrival it
 * hitches the animal if that transport is still free, then idles either way.
 */
using MeldeMex;
using System;
using System.Linq;

namespace DawnOfMan
{
    public class AiRuleDomesticAnimalGoTransport : AiRule
    {
        public AiRuleDomesticAnimalGoTransport()
        {
        }

        public override bool run(Being being)
        {
            if (being.hasAnyFlag(EntityFlags.Draught) && being.getAttachedEntity() == null)
            {
                Transport transport = EntityManager.CurrentInstance.findNearestUnpoweredTransport(being);
                if (transport != null)
                {
                    being.goTo(transport, this);
                    return true;
                }
            }

            return false;
        }

        override public void onTarget(Being being)
        {
            Transport transport = (Transport)being.getTargetEntity();
            // The transport is checked again on arrival, since another animal may have attached in
            // the meantime.
            if (transport != null && transport.getAttachedEntity() == null)
            {
                // A Young animal is forced to adult before it is attached.
                if(being.getAge() == Age.Young)
                {
                    being.forceAdult();
                }

                being.attach(transport);
            }
            
            // Runs whether or not the attach happened.
            being.setIdle(AnimationType.Count);
        }
    }
}
