using System;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// One thrown projectile moving along a parabolic arc from its origin to a fixed destination,
	/// reporting hit or miss through the callback exactly once.
	/// </summary>
	public class Missile
	{
		private GameObject mObject;
		private ResourceType mWeapon;

		private PhysicalEntity mAttacker;
		private PhysicalEntity mTarget;
		private Vector3 mOrigin;
		private Vector3 mDestination;
		private Vector3 mDirection;

		private Vector3 mPreviousPosition;

		private float mTime;
		private float mTotalTime;
		private float mTimeCutoff;
		private float mHeightMultiplier = 0.1f;
		private float mHeightCutoff;
		private MissileCallback mCallback;

		public Missile( GameObject missileObject, Vector3 destination, PhysicalEntity attacker, PhysicalEntity target,
			ResourceType weapon, float speed, MissileCallback callback )
		{
			mObject = missileObject;

			mDestination = destination;
			mCallback = callback;

			mOrigin = missileObject.transform.position;
			mWeapon = weapon;
			mAttacker = attacker;
			mTarget = target;

			// calculate how much time will pass before the missile reaches the destination at this speed
			mTotalTime = (destination - mOrigin).magnitude / speed;
			mTimeCutoff = mTotalTime + 2; // longer than the actual duration, just in case something went wrong; but
			// 	let it continue so the player can see it
			mHeightCutoff = attacker.getPosition().y - 5; // 5 units below the point where the missile was thrown
			mTime = 0;

			TrailRenderer trail = mObject.AddComponent<TrailRenderer>();
			trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			trail.material = GlobalResources.getMaterial( GlobalMaterial.Trail );
			trail.startWidth = 0.1f;
			trail.endWidth = 0.05f;

			mHeightMultiplier = 0.1f;
			// Throws from inactive attackers or at watchtowers get a higher arc.
			if( !attacker.isActive() || target.hasAnyFlag( EntityFlags.Watchtower ) )
				mHeightMultiplier = 0.15f;

			var i = mDestination - mObject.transform.position;
			// Skips setting the facing when origin and destination coincide, because normalizing a
			// zero vector gives no direction.
			if( i.sqrMagnitude > Mathf.Epsilon )
			{
				mDirection = i.normalized;
				mObject.transform.forward = mDirection;
			}

			mPreviousPosition = mObject.transform.position;
		}

		public bool update( float timeStep )
		{
			mTime += timeStep;
			var normT = mTime / mTotalTime;

			bool hit = false;

			// Collision is tested before moving, against the segment from the previous step, so a
			// hit ends the flight before the next position.
			if( doCollision( out hit ) )
			{
				mCallback( this, hit );

				return( true );
			}

			if( mTime < mTimeCutoff && getPosition().y > mHeightCutoff )
			{
				// add a height based on a [0..0.5..1.0..0.5..0.0] curve, where the height is relative to
				// the distance between origin and destination, and the height multiplier
				var diff = mDestination - mOrigin;
				var maxHeight = diff.magnitude * mHeightMultiplier;
				// compute a value in the range [-1..1]
				var t = ( normT - 0.5f ) * 2;
				var tSquared = t * t;
				// Parabola peaking at 1 when normT is 0.5 and 0 at both ends; for a 20-unit throw
				// at multiplier 0.1 the peak is 2 units up.
				var heightMultiplier = -tSquared + 1;

				mPreviousPosition = mObject.transform.position;

				// set the new position
				mObject.transform.position = mOrigin + diff * normT + heightMultiplier * Constants.Vector3Up * maxHeight;
				mObject.transform.forward = (mObject.transform.position - mPreviousPosition).normalized;

				return( false );
			}

			// Reaching the time or height cutoff reports a miss.
			mCallback( this, false );

			return( true );
		}

		private bool doCollision( out bool hit )
		{
			hit = false;

			if( mCallback != null )
			{
				// Tests one unit ahead along the heading, so fast steps are less likely to pass
				// through the target.
				var collisionPosition = mObject.transform.position + mObject.transform.forward;
				var direction = mObject.transform.forward;

				if( doIntersection( mPreviousPosition, collisionPosition, mTarget.getCenter() ) )
				{
					var beingTarget = mTarget as Being;
					// Non-beings are always hit; beings can dodge, and a dodge still ends the
					// missile, with hit left false.
					if( beingTarget == null ||
						!RandomGenerator.Instance.randomBool( beingTarget.getBeingType().getDodgeChance() ) )
					{
						SfxPlayer.Instance.play3D( getProjectileImpactSound( mTarget ), mTarget.getPosition(), AudioFlags.None );

						hit = true;

						// Only create impact particles if target is active
						if( mTarget.isActive() )
						{
							var ray = new Ray( collisionPosition, direction );

							if( !mTarget.intersectsRay( ray, out var distance ) )
								distance = Vector3.Distance( mTarget.getPosition(), collisionPosition ) - mTarget.getMinHalfSize();

							var impact = ParticleManager.CurrentInstance.create( mTarget.getPhysicalEntityType().getImpactParticles(), ray.origin + ray.direction * distance, -ray.direction );
							impact.stop( 2 );
						}
					}

					return( true );
				}
			}

			return( false );
		}

		private bool doIntersection( Vector3 missilePreviousPosition, Vector3 missilePosition, Vector3 targetPosition )
		{
			if( mTarget.isActive() )
			{
				// Beings get a double-size radius, so small moving targets are easier to hit than
				// structures.
				var radius = mTarget is Structure ? mTarget.getMaxHalfSize() + 1 : ( mTarget.getMaxHalfSize() * 2 + 1 );
				var radiusSquared = radius * radius;
				var rayDir = ( missilePreviousPosition - missilePosition ).normalized;
				float rayLength = Vector3.Distance( missilePreviousPosition, missilePosition );

				// Samples the segment every 0.5 units; a segment shorter than that is checked only
				// at its end point.
				for( float t = 0; t < rayLength; t += 0.5f )
				{
					var point = missilePosition + rayDir * t;
					var sqrMag = ( point - targetPosition ).sqrMagnitude;
					if( sqrMag < radiusSquared )
						return( true );
				}
			}

			return( false );
		}

		public SfxDefinition3D getProjectileImpactSound( PhysicalEntity targetEntity )
		{
			// projectile types we're considering are rock, arrow, bullet and piercing; hence, *explicitly*, we want
			// to detect when the projectile is rock and nothing else
			// any other projectile type (arrow, bullet etc) is forced to produce 'piercing'

			if( targetEntity is Being )
			{
				switch( mWeapon.getProjectileType() )
				{
					case ProjectileType.Rock:
						return AudioList<AudioListGame>.Instance.MissileBluntHitBeing;

					default:
						return AudioList<AudioListGame>.Instance.MissilePiercingHitBeing;
				}
			}
			else
			{
				switch( mWeapon.getProjectileType() )
				{
					case ProjectileType.Rock:
						return AudioList<AudioListGame>.Instance.MissileBluntHitStructure;

					default:
						return AudioList<AudioListGame>.Instance.MissilePiercingHitStructure;
				}
			}
		}

		public void destroy()
		{
			UnityEngine.Object.Destroy( mObject );
			mObject = null;
		}

		public Vector3 getDestination()
		{
			return( mDestination );
		}

		public Vector3 getPosition()
		{
			return( mObject.transform.position );
		}

		public Vector3 getDirection()
		{
			return( mObject.transform.forward );
		}

		public PhysicalEntity getTarget()
		{
			return( mTarget );
		}

		public PhysicalEntity getAttacker()
		{
			return( mAttacker );
		}

		public ResourceType getWeapon()
		{
			return( mWeapon );
		}
	}
}
