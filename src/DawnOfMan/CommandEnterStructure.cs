/*
 * A rule whose run always returns false. On arrival at a structure that can store this being's
 * type, a Restplace puts the being to rest and any other structure shelters it. Otherwise the
 * being idles.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class CommandEnterStructure : AiRule
    {
        public CommandEnterStructure()
        {
        }

        public override bool run(Being being)
        {
            return false;
        }

        public override void onTarget(Being being)
        {
            // The as cast yields null for a target that is not a structure, which falls through to
            // idle.
            Structure structure = being.getTargetEntity() as Structure;
            if (structure != null && structure.canStoreEntity(being.getBeingType()))
            {
                if (structure.hasAnyFlag(EntityFlags.Restplace))
                {
                    being.setState(BeingStateResting.create(structure));
                }
                else
                {
                    being.setState(BeingStateSheltering.create(structure));
                }
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
