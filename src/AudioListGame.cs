/*
 * Holds the sound definitions for in-game world events, set in the inspector and grouped by Header
 * into structures, human actions, voices, combat and hits, along with two chance values. The
 * shared instance comes from AudioList, which loads it from the Audio/PrefabAudioListGame resource
 * and caches it.
 */
using MeldeMex;
using System;
using UnityEngine;

[Serializable]
public class AudioListGame : AudioList<AudioListGame>
{
	// Other
	public float HumanIdleChance = 0.1f;

	[Header( "General" )]
	public SfxDefinition3D TreeFalling;
	public SfxDefinition3D HearthFire;
	public SfxDefinition3D GateOpen;
	public SfxDefinition3D GateClose;
	public SfxDefinition3D StructureDestroyed;

	[Header( "Human Actions" )]
	public SfxDefinitionDelayed CuttingDown;
	public SfxDefinitionDelayed FishingHarpoon;
	public SfxDefinitionDelayed Mining;
	public SfxDefinitionDelayed Building;

	[Header( "Human Task Done" )]
	public SfxDefinition3D DoneMale;
	public SfxDefinition3D DoneFemale;

	[Header( "Human Idles" )]
	public SfxDefinition3D IdleMale;
	public SfxDefinition3D IdleFemale;
	public SfxDefinition3D IdleChild;

	[Header( "Human Victory" )]
	public SfxDefinition3D VictoryMale;
	public SfxDefinition3D VictoryFemale;

	[Header( "Human Death" )]
	public SfxDefinition3D DeathMale;
	public SfxDefinition3D DeathFemale;
	public SfxDefinition3D DeathChild;

	[Header( "Human Combat Voices" )]
	public SfxDefinition3D AttackVoiceMale;
	public SfxDefinition3D AttackVoiceFemale;
	public SfxDefinition3D HitVoiceMale;
	public SfxDefinition3D HitVoiceFemale;

	/// <summary>
	/// Range limits the inspector value to 0..1; the default is 0.5.
	/// </summary>
	[Range( 0f, 1f )]
	public float BattlecryChance = 0.5f;

	public SfxDefinition3D BattlecryMale;
	public SfxDefinition3D BattlecryFemale;

	[Header( "Human Attack" )]
	public SfxDefinitionDelayed AttackMelee;
	public SfxDefinitionDelayed AttackRanged;

	[Header( "Human Hit" )]
	public SfxDefinition3D MissilePiercingHitBeing;
	public SfxDefinition3D MissileBluntHitBeing;
	public SfxDefinition3D MeleeWeaponHitBeing;

	/// <summary>
	/// The same three hit kinds as the group above, for hits that land on a structure rather than
	/// on a being.
	/// </summary>
	public SfxDefinition3D MissilePiercingHitStructure;
	public SfxDefinition3D MissileBluntHitStructure;
	public SfxDefinition3D MeleeWeaponHitStructure;

	[Header( "Animal Hit" )]
	public SfxDefinition3D BeingHitBeing;
}
