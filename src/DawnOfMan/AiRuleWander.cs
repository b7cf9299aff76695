/*
 * An AI rule that sends a human on a short walk near the nearest structure flagged Restplace. It
 * runs only when the wander time has run out, the human had no recent direct task and the
 * settlement is not on alert. It picks a random point within 20 units of that structure and snaps
 * it with findNearestDryActiveColorNode, using the color index of the human's nearest active node.
 * Nodes with a slope of 0.25 or more are rejected; otherwise the human drops heavy items and
 * transport, walks to a point near the node and resets its wander time.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleWander : AiRule
	{

		private const float WanderDistance = 20f;
		public const float WanderTimePeriod = 30f;
		private const float WanderTimeWariance = 10f;
		
		public AiRuleWander()
		{

		}
		
		public override bool run( Being being )
		{
			// The cast assumes the being is a Human; any other type throws InvalidCastException.
			Human human = (Human) being;

			if ( canPerform( human ) )
			{
				EntityManager entityManager = EntityManager.CurrentInstance;
				Structure settlement = entityManager.findNearestStructure( human.getPosition(), EntityFlags.Restplace );

				if ( settlement != null )
				{
					RandomGenerator randomGenerator = RandomGenerator.Instance;
					Vector3 destination = settlement.getPosition() + randomGenerator.rangeFlatVector( WanderDistance );
					NavigationNode selectedNode = entityManager.getNavigationGraph().findNearestDryActiveColorNode( destination, human.getNearestActiveNode().getColorIndex() );
					
					// With no node, or a slope of 0.25 or more, run returns false and the human is
					// left untouched.
					if ( selectedNode != null && selectedNode.calculateSlope() < 0.25f )
					{
						human.dropHeavyItemsAndTransport();
						human.goTo( selectedNode.getPosition() + randomGenerator.rangeFlatVector( 0.5f ), 1.0f , this );
						human.resetWanderTime();
						
						return true;
					}
				}
			}

			return false;
		}

		private bool canPerform( Human human )
		{
			// The wander time must have fallen to zero or below before another wander is allowed.
			if ( human.getWanderTime() > 0 )
			{
				return false;
			}

			if ( human.hadDirectTaskRecently() )
			{
				return false;
			}

			if ( SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert )
			{
				return false;
			}

			return true;
		}
		
		public override string getDescription()
		{
			return StringList.get( "description_wandering" );
		}
	}
}
