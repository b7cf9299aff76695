/*
 * A rule whose run never fires; on arrival it reuses AiRuleCombat.onCombatTarget, so this path
 * makes the same choice to strike, close in again or idle.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class CommandAttack : AiRule
    {
        public CommandAttack()
        {
        }

        public override bool run(Being being)
        {
            return false;
        }

        public override void onTarget(Being being)
        {
            AiRuleCombat.onCombatTarget(being, this);
        }
    }
}
