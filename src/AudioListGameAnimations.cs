/*
 * Maps animation clips to sound definitions: getDefinition scans Clips linearly by animation name
 * and returns null when nothing matches, and OnValidate forwards editor validation to each entry.
 */
using MeldeMex;
using System;

[Serializable]
public class AudioListGameAnimations : AudioList<AudioListGameAnimations>
{
	public SfxDefinitionAnimation[] Clips;

	public SfxDefinitionAnimation getDefinition( string animationName )
	{
		int count = Clips.Length;

		for ( int i = 0 ; i < count ; ++i )
		{
			// The first matching entry wins, so a later entry with a duplicate animation name is
			// never returned.
			if ( Clips[i].Animation.name == animationName )
			{
				return Clips[i];
			}
		}

		return null;
	}

	public void OnValidate()
	{
		foreach ( SfxDefinitionAnimation clip in Clips )
		{
			clip.onValidate();
		}
	}
}
