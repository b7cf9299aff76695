/*
 * Tracks one resource source in the world: its scene object, a hemisphere bounding volume used for
 * ray picking and point tests, the remaining amount and a saved state. The constructor parses a
 * "name:amount" resource string and records the starting amount. decreaseAmount drains that amount
 * and, at zero or below, either swaps the object for an exhausted prefab or removes it. Only
 * Index, Amount and State are serialized. After loading, initState copies the amount and state
 * from another Minable and replays the matching transition to rebuild the scene object.
 */
using System;
using System.Linq;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
public class Minable : SelfSerializable {
	private string mContextAction ;
	private EntityTypeRef<TechType> mTech ;
	private EntityTypeRef<ResourceType> mResource ;
	private int mDepositPrototypeIndex ;
	private int mVariantIndex ;
	private int mOriginalAmount ;
	/// <summary>
	/// Only this part is serialized; the bounds, object, flags and resource are rebuilt by the
	/// constructor.
	/// </summary>
	private SaveState mSaveState = new SaveState() ;
	private OrientedVolume mBounds ;
	private GameObject mObject ;
	private GameObject mExhaustedPrefab ;
	private MinableFlags mFlags ;

	private class SaveState {
		public int Index ;
		public int Amount = 0 ;
		public MinableState State = MinableState.Available ;
	}

	public Minable() {
	}

	public Minable( int index , int depositPrototypeIndex , int variantIndex , GameObject gameObject , GameObject exhaustedPrefab , string contextAction , string resources , string tech , MinableFlags flags = MinableFlags.None ) {
		mSaveState.Index = index ;
		mDepositPrototypeIndex = depositPrototypeIndex ;
		mVariantIndex = variantIndex ;
		mObject = gameObject ;
		mExhaustedPrefab = exhaustedPrefab ;
		
		// Deposits, whose prototype index is not -1, only allow variants 0 and 1; non-deposits
		// accept any variant index.
		if( mVariantIndex >= 2 && depositPrototypeIndex != -1 ) {
			throw new GameException( "Variant index for " + gameObject.name + " is " + mVariantIndex ) ;
		}

		Bounds lLocalBounds = gameObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds ;

		// The hemisphere radius is the smaller horizontal half-extent and its height is the full
		// mesh height; for example, extents (2, 1.5, 3) give radius 2 and height 3.
		mBounds = new OrientedVolume( mObject.transform , new BoundingHemiSphere( Constants.Vector3Zero , Mathf.Min( lLocalBounds.extents.x , lLocalBounds.extents.z ) , lLocalBounds.extents.y * 2.0f ) ) ;

		mContextAction = contextAction ;

		if( tech != null && tech.Length > 0 ) {
			mTech = new EntityTypeRef<TechType>( tech ) ;
		}

		mFlags = flags ;

		// The expected form is "name:amount"; for example, "Stone:40" gives resource Stone and
		// amount 40.
		var lSplits = resources.Split( ':' ) ;

		mResource = new EntityTypeRef<ResourceType>( lSplits[ 0 ] ) ;

		if( !int.TryParse( lSplits[ 1 ] , out mSaveState.Amount ) ) {
			throw new GameException( "Invalid resources sttring in minable: " + gameObject.name ) ;
		}

		// getRatio and isModified compare the live amount against this value.
		mOriginalAmount = mSaveState.Amount ;
	}

	/// <summary>
	/// Call this on a constructed instance; Available needs no action, while the other two states
	/// replay the transition that destroys or replaces the scene object.
	/// </summary>
	public void initState( Minable minable ) {
		mSaveState.Amount = minable.mSaveState.Amount ;

		mSaveState.State = minable.mSaveState.State ;

		switch( minable.mSaveState.State ) {
		case MinableState.SurfaceExhausted :
			onSurfaceExhausted() ;

			break ;

		case MinableState.MineBuilt :
			onMineBuilt() ;

			break ;
		}
	}

	public int getIndex() {
		return mSaveState.Index ;
	}

	public int getDepositPrototypeIndex() {
		return mDepositPrototypeIndex ;
	}

	public ResourceType getResourceType() {
		return mResource.Value ;
	}

	public bool isDeposit() {
		return mDepositPrototypeIndex != -1 ;
	}

	public int getAmount() {
		return mSaveState.Amount ;
	}

	public int getOriginalAmount() {
		return mOriginalAmount ;
	}

	/// <summary>
	/// This is the fraction left; for example, 15 of 60 gives 0.25. An original amount of zero
	/// yields infinity or NaN.
	/// </summary>
	public float getRatio() {
		return (( float ) mSaveState.Amount) / (( float ) mOriginalAmount) ;
	}

	public int getVariantIndex() {
		return mVariantIndex ;
	}

	public GameObject getGameObject() {
		return mObject ;
	}

	/// <summary>
	/// mTech is only assigned when the constructor received a non-empty tech string.
	/// </summary>
	public TechType getTechType() {
		return mTech.Value ;
	}

	/// <summary>
	/// The amount is not clamped and may go negative; any result at zero or below runs the
	/// exhausted transition.
	/// </summary>
	public void decreaseAmount( int amount ) {
		mSaveState.Amount -= amount ;

		if( mSaveState.Amount <= 0 ) {
			// With no exhausted prefab the object is simply removed, so NavCollision minables
			// first re-enable the terrain's prop nodes for this object.
			if( mExhaustedPrefab == null ) {
				if( hasAnyFlag( MinableFlags.NavCollision ) ) {
					TerrainManager.CurrentInstance.setPropNodesActive( getGameObject() , true ) ;
				}
			}

			onSurfaceExhausted() ;
		}
	}

	private void onSurfaceExhausted() {
		mSaveState.State = MinableState.SurfaceExhausted ;

		// The old object is kept until the replacement has copied its parent, pose and layer, and
		// only then destroyed.
		var lOldGameObject = mObject ;

		if( mExhaustedPrefab != null ) {
			mObject = UnityEngine.Object.Instantiate( mExhaustedPrefab ) ;

			mObject.transform.parent = lOldGameObject.transform.parent ;

			mObject.transform.position = lOldGameObject.transform.position ;
			mObject.transform.rotation = lOldGameObject.transform.rotation ;

			mObject.SetActive( true ) ;
			
			mObject.layer = lOldGameObject.layer ;

			Bounds lLocalBounds = mObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds ;

			// Bounds are rebuilt from the replacement mesh in the same way as in the constructor,
			// so picking and radius follow the exhausted model.
			mBounds = new OrientedVolume( mObject.transform , new BoundingHemiSphere( Constants.Vector3Zero , Mathf.Min( lLocalBounds.extents.x , lLocalBounds.extents.z ) , lLocalBounds.extents.y * 2.0f ) ) ;
		} else {
			// A null object makes isActive return false; getPosition and getRotation need a live
			// object.
			mObject = null ;
		}

		GameObject.Destroy( lOldGameObject ) ;
	}

	public void onMineBuilt() {
		mSaveState.State = MinableState.MineBuilt ;

		GameObject.Destroy( mObject ) ;
		mObject = null ;

		// Zeroing the amount makes isModified return true whenever the original amount was
		// nonzero.
		mSaveState.Amount = 0 ;
	}

	public bool hasAnyFlag( MinableFlags flags ) {
		// This is true if any one of the given bits is set, not only when all of them are.
		return( mFlags & flags ) != 0 ;
	}

	public void serialize( Serializer serializer , SerializerState serializerState ) {
		serializer.serializeCondensed( mSaveState , serializerState ) ;
	}

	public void deserialize( Deserializer deserializer , DeserializerState deserializerState ) {
		deserializer.deserializeCondensed( mSaveState , deserializerState ) ;
	}

	public Vector3 getPosition() {
		return mObject.transform.position ;
	}

	public Quaternion getRotation() {
		return mObject.transform.rotation ;
	}

	public bool isModified() {
		return mSaveState.Amount != mOriginalAmount ;
	}

	public string getContextAction() {
		return mContextAction ;
	}

	public bool intersectsRay( Ray ray , out float distance ) {
		return mBounds.intersectsRay( ray , out distance ) ;
	}

	public bool contains( Vector3 position ) {
		return mBounds.contains( position ) ;
	}

	public float getRadius() {
		return mBounds.getSize().x * 0.5f ;
	}

	public bool isActive() {
		return mObject != null ;
	}

	public void destroy() {
		GameObject.Destroy( mObject ) ;
		mObject = null ;
	}

	public OrientedVolume getBoundingVolume() {
		return mBounds ;
	}
}
}
