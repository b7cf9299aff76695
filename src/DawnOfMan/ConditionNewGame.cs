/*
 * Holds only when evaluated for the NewGame event reason; it has no configurable state.
 */
using MeldeMex;

namespace DawnOfMan
{
public class ConditionNewGame: LogicalCondition
{
    public ConditionNewGame() {
    }
  
    public override bool evaluate(EventReason eventReason)
    {
        return eventReason == EventReason.NewGame;
    }
}
}
