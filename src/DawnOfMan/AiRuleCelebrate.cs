/*
 * Puts a being with the Victorious status flag into the celebrating state and returns true; any
 * other being makes run return false.
 */
namespace DawnOfMan
{
    public class AiRuleCelebrate : AiRule
    {
        public AiRuleCelebrate()
        {
        }

        public override bool run(Being being)
        {
            if(being.hasAnyStatusFlag(StatusFlags.Victorious))
            {
                being.setState(BeingStateCelebrating.create());
                return true;
            }
            return false;
        }
    }
}
