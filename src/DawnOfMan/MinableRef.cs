/*
 * Refers to a Minable by its index, so only the index needs saving; every call resolves it again
 * through the current TerrainManager instance. Position, name and destroyed state are read from
 * the resolved Minable, and equivalence compares indices.
 */
using UnityEngine ;

using MeldeMex ;

namespace DawnOfMan
{
public class MinableRef : TerrainRef {
	private SaveState mSaveState = new SaveState() ;

	private class SaveState {
		public int MinableIndex ;
	}

	public MinableRef() {
	}

	public MinableRef( int minableIndex ) {
		mSaveState.MinableIndex = minableIndex ;
	}

	public Minable getMinable() {
		return TerrainManager.CurrentInstance.getMinable( mSaveState.MinableIndex ) ;
	}

	public override Vector3 getPosition() {
		return getMinable().getPosition() ;
	}

	public override void serialize( Serializer serializer , SerializerState serializerState ) {
		serializer.serialize( mSaveState , serializerState ) ;
	}

	public override void deserialize( Deserializer deserializer , DeserializerState deserializerState ) {
		deserializer.deserialize( mSaveState , deserializerState ) ;
	}

	public override bool isEquivalent( TerrainRef terrainRef ) {
		var lMinableRef = terrainRef as MinableRef ;

		if( lMinableRef != null ) {
			// Two refs match only when both are MinableRefs with the same index; other TerrainRef
			// kinds never match.
			return lMinableRef.mSaveState.MinableIndex == mSaveState.MinableIndex ;
		} else {
			return false ;
		}
	}

	public override string getName() {
		return getMinable().getResourceType().getName() ;
	}

	public override bool isDestroyed() {
		return !getMinable().isActive() ;
	}
}
}
