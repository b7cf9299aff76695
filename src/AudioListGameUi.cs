/*
 * Holds the UI sound definitions for structure placement, messages, alerts and miscellaneous
 * events, plus the alert period. The instance is loaded through AudioList from the
 * Audio/PrefabAudioListGameUi resource.
 */
using MeldeMex;
using System;
using UnityEngine;

[Serializable]
public class AudioListGameUi : AudioList<AudioListGameUi>
{
	/// <summary>
	/// Range holds the inspector value to between 1 and 30; the default is 10.
	/// </summary>
	[Range( 1f, 30f )]
	public float AlertPeriod = 10;

	[Header( "Placement" )]
	public SfxDefinition2D StructurePlaced;
	public SfxDefinition2D StructurePlacedFail;
	public SfxDefinition2D StructureModify;
	public SfxDefinition2D FieldPlaced;

	[Header( "Messages" )]
	public SfxDefinition2D MessageNormal;
	public SfxDefinition2D MessageImportant;
	public SfxDefinition2D MessageNegative;
	public SfxDefinition2D MessageWarning;
	public SfxDefinition2D MessageHint;
	public SfxDefinition2D MessageKnowledge;
	public SfxDefinition2D MessageKnowledgeImportant;

	[Header( "Alerts" )]
	public SfxDefinition2D AlertStart;
	public SfxDefinition2D AlertRepeating;

	[Header( "Misc" )]
	public SfxDefinition2D SelectionClick;
	public SfxDefinition2D PrimalVisionEnable;
	public SfxDefinition2D PrimalVisionDisable;
	public SfxDefinition2D UnlockTech;
	public SfxDefinition2D MilestoneSound;
	public SfxDefinition2D MessageDialog;
}
