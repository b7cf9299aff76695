/*
 * Lists the ambient loop definitions for calm, windy and rainy conditions and their combinations,
 * for river, lake, blizzard and primal vision, plus a positional thunder effect, all loaded
 * through AudioList.
 */
using MeldeMex;
using System;

[Serializable]
public class AudioListGameAmbient : AudioList<AudioListGameAmbient>
{
	public MeldeMex.SfxDefinitionAmbient AmbientPrimalVision;

	public MeldeMex.SfxDefinitionAmbient AmbientCalm;

	public MeldeMex.SfxDefinitionAmbient AmbientWindy;

	public SfxDefinitionAmbient AmbientVeryWindy;

	public MeldeMex.SfxDefinitionAmbient AmbientRainy;

	public MeldeMex.SfxDefinitionAmbient AmbientRainyWindy;

	public SfxDefinitionAmbient AmbientRainyVeryWindy;

	public MeldeMex.SfxDefinitionAmbient WaterRiver;

	public SfxDefinitionAmbient WaterLake;

	public SfxDefinitionAmbient Blizzard;

	public SfxDefinition3D Thunder;
}
