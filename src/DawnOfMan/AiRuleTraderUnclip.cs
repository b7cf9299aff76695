/*
 * An AI rule that moves a trader out of its parent trader's space. When the parent is idle and the
 * two are closer than the sum of their half sizes, it sends the trader away from the parent and
 * returns true.
 */
using MeldeMex;


namespace DawnOfMan
{
	public class AiRuleTraderUnclip : AiRule
	{
		public AiRuleTraderUnclip()
		{
		}
		
		public override bool run( Being being )
		{
			// The cast assumes the being is a Trader; any other type throws InvalidCastException.
			Trader trader = (Trader) being;
			Trader parentTrader = trader.getParentTrader();
			
			if ( parentTrader != null )
			{
				if ( parentTrader.isIdle() )
				{
					UnityEngine.Vector3 distanceVector = parentTrader.getPosition() - being.getPosition();
					float distanceToParent = distanceVector.magnitude;
					float safeDistance = parentTrader.getMaxHalfSize() + being.getMaxHalfSize();

					if ( distanceToParent < safeDistance )
					{
						UnityEngine.Vector3 target = being.getDirection();

						// When the two are almost on top of each other, the direction away from
						// the parent is unreliable, so the trader's own facing is used. For
						// example, half sizes 2 and 1 at distance 1 move it 2.5 units.
						if ( distanceToParent > 0.1f )
						{
							target = -distanceVector.normalized;
						}

						being.goTo( being.getPosition() + target * ( safeDistance - distanceToParent + 0.5f ), 0.2f, this );

						return true;
					}
				}
			}

			return false;
		}
	}
}
