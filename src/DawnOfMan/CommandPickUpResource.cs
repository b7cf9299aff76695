/*
 * A rule whose run never fires. On arrival it loads the targeted resource from a structure or the
 * ground and plays the Loading idle. A resource that is missing, locked or too far away leads to a
 * plain idle instead.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class CommandPickUpResource : AiRule
    {
        public CommandPickUpResource()
        {
        }

        public override bool run(Being being)
        {
            return false;
        }

        public override void onTarget(Being being)
        {
            Resource resource = being.getTargetEntity() as Resource;
            // The distance is flat and must be under the resource's own target distance, and a
            // locked resource is not loaded.
            if (resource != null && being.flatDistance(resource) < resource.getTargetDistance() && !resource.isLocked())
            {
                being.loadResourceFromStructureOrGround(resource, SlotType.Count);
                being.setIdle(AnimationType.Loading);
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
