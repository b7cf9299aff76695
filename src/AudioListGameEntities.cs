/*
 * Stores per-entity-type sound definitions for animal hits, deaths, idles and attacks and for
 * crafting. Each public getter picks one array and hands it to a linear search that compares the
 * EntityType's id with each entry's EntityId, returning the first match or null. OnValidate
 * forwards editor validation to every entry of all five arrays.
 */
using MeldeMex;
using System;
using DawnOfMan;

[Serializable]
public class AudioListGameEntities : AudioList<AudioListGameEntities>
{
	public SfxDefinitionEntity[] AnimalHit;

	public SfxDefinitionEntity[] AnimalDeath;

	public SfxDefinitionEntityIdle[] AnimalIdle;

	public SfxDefinitionEntity[] AnimalAttack;

	public SfxDefinitionEntity[] Crafting;

	private SfxDefinitionEntity getEntitySound( MeldeMex.SfxDefinitionEntity[] entitySoundArray, EntityType entityType )
	{
		int count = entitySoundArray.Length;
		// The id is fetched once before the loop; string == compares contents, so entries match by
		// value rather than by reference.
		string entityId = entityType.getId();

		for ( int index = 0 ; index < count ; ++index )
		{
			if ( entitySoundArray[index].EntityId == entityId )
			{
				return entitySoundArray[index];
			}
		}

		return null;
	}

	/// <summary>
	/// Same search as getEntitySound, but typed for idle definitions so callers get
	/// SfxDefinitionEntityIdle without a cast.
	/// </summary>
	private SfxDefinitionEntityIdle getEntitySoundIdle( MeldeMex.SfxDefinitionEntityIdle[] entitySoundArray, EntityType entityType )
	{
		int count = entitySoundArray.Length;
		string entityId = entityType.getId();

		for ( int index = 0 ; index < count ; ++index )
		{
			if ( entitySoundArray[index].EntityId == entityId )
			{
				return entitySoundArray[index];
			}
		}

		return null;
	}

	public SfxDefinitionEntity getDeathSound( EntityType entityType )
	{
		return this.getEntitySound( this.AnimalDeath, entityType );
	}

	public SfxDefinitionEntity getHitSound( EntityType entityType )
	{
		return this.getEntitySound( this.AnimalHit, entityType );
	}

	public SfxDefinitionEntityIdle getIdleSound( EntityType entityType )
	{
		return this.getEntitySoundIdle( AnimalIdle, entityType );
	}

	public SfxDefinitionEntity getAttackSound( EntityType entityType )
	{
		return this.getEntitySound( AnimalAttack, entityType );
	}

	public SfxDefinitionEntity getCraftingSound( EntityType entityType )
	{
		return this.getEntitySound( this.Crafting, entityType );
	}

	public void OnValidate()
	{
		this.validateArray( this.AnimalHit );
		this.validateArray( this.AnimalDeath );
		// The idle array is accepted here through array covariance, since
		// SfxDefinitionEntityIdle[] converts to SfxDefinitionEntity[].
		this.validateArray( this.AnimalIdle );
		this.validateArray( this.AnimalAttack );
		this.validateArray( this.Crafting );
	}

	private void validateArray( SfxDefinitionEntity[] entitySoundArray )
	{
		// An array the inspector has not created yet is skipped, so validation does not throw on a
		// fresh component.
		if ( entitySoundArray != null )
		{
			foreach ( SfxDefinitionEntity definition in entitySoundArray )
			{
				definition.onValidate();
			}
		}
	}
}
