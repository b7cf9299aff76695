/*
 * Owns every in-flight missile. create instantiates the projectile prefab under a single
 * "Missiles" parent and wraps it in a Missile, and update steps each missile once per call.
 * Missiles whose update reports they are finished are destroyed and dropped from the list. destroy
 * tears down all missiles and the parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class MissileManager
	{
		/// <summary>
		/// Used both for the lead time in throwAtTarget and as every missile's flight speed.
		/// </summary>
		public const float MissileSpeed = 15f;

		private GameObject mParentObject;
		private List<Missile> mMissiles;
		/// <summary>
		/// Finished missiles are collected here and removed after the loop. Removing inside the
		/// index loop would skip the next missile and overrun the cached count.
		/// </summary>
		private List<Missile> mMissilesPendingDestruction;

		public MissileManager()
		{
			mParentObject = new GameObject();
			mParentObject.name = "Missiles";
			mMissiles = new List<Missile>();
			mMissilesPendingDestruction = new List<Missile>();
		}

		public void destroy()
		{
			for( int x = 0; x < mMissiles.Count; ++x )
				mMissiles[x].destroy();

			mMissiles.Clear();

			Object.Destroy( mParentObject );
		}

		public void update( float timeStep )
		{
			var missileCount = mMissiles.Count;
			for( var x = 0; x < missileCount; ++x )
			{
				if( mMissiles[x].update( timeStep ) )
				{
					mMissilesPendingDestruction.Add( mMissiles[x] );
				}
			}

			if( mMissilesPendingDestruction.Count > 0 )
			{
				for( var x = 0; x < mMissilesPendingDestruction.Count; ++x )
				{
					var missile = mMissilesPendingDestruction[x];
					missile.destroy();
					mMissiles.Remove( missile );
				}

				mMissilesPendingDestruction.Clear();
			}
		}

		public void throwAtTarget( Vector3 origin, PhysicalEntity attacker, PhysicalEntity target, ResourceType weapon, 
			MissileCallback callback )
		{
			var deltaDistance = Vector3.Distance( target.getPosition(), origin );

			// Lead the target by its velocity over the missile's flight time
			var deltaTime = deltaDistance / MissileSpeed;
			// For a target 30 units away, the flight takes 2 seconds, so the aim point moves by
			// twice the velocity. The distance is measured from getPosition, while the aim starts
			// at getMissileTarget.
			var destination = target.getMissileTarget() + target.getVelocity() * deltaTime;

			EntityManager.CurrentInstance.getMissileManager().create( weapon.getModelProjectile(),
				origin, destination, attacker, target, weapon, callback );
		}

		public void create( GameObject prefab, Vector3 origin, Vector3 destination, PhysicalEntity attacker,
			PhysicalEntity target, ResourceType weapon, MissileCallback callback )
		{
			var missileObject = Object.Instantiate( prefab ) as GameObject;
			missileObject.transform.parent = mParentObject.transform;
			missileObject.transform.position = origin;
			missileObject.transform.forward = ( destination - origin ).normalized;

			var missile = new Missile( missileObject, destination, attacker, target, weapon, MissileSpeed, callback );
			mMissiles.Add( missile );
		}
	}
}
