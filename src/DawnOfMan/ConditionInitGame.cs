/*
 * Holds only when evaluated for the InitGame event reason; it has no configurable state.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionInitGame: LogicalCondition
{
    public ConditionInitGame() {
    }
  
    public override bool evaluate(EventReason eventReason)
    {
        return eventReason == EventReason.InitGame;
    }
}
}
