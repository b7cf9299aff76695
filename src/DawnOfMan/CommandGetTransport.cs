/*
 * A rule whose run never fires. On arrival at a transport that can take a human, it attaches the
 * human. If that transport is VeryHeavy and already had an attachment, the human then follows that
 * attached entity; otherwise it idles.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class CommandGetTransport : AiRule
    {
        public CommandGetTransport()
        {
        }

        public override bool run(Being being)
        {
            return false;
        }

        public override void onTarget(Being being)
        {
            Transport transport = being.getTargetEntity() as Transport;
            PhysicalEntity vitctimTransport = null;

            if (transport != null && transport.canAttachHuman())
            {
                if (transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.getAttachmentCount() > 0)
                {
                    // Read before attachHuman is called, so the entity followed afterwards is the
                    // one that was already attached.
                    vitctimTransport = transport.getAttachedEntity();
                }

                transport.attachHuman((Human)being);
            }

            if (vitctimTransport != null)
            {
                being.setState(BeingStateFollowing.create(vitctimTransport));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
