/*
 * Holds the game-music playlist entries, two tension tracks, two silence durations and playlist
 * ids 1 to 3; the title playlist id 0 is in AudioListGlobal.
 */
using MeldeMex;
using System;
using UnityEngine;

[Serializable]
public class AudioListGameMusic : AudioList<AudioListGameMusic>
{
	public MusicDefinition[] GameMusic;
	public MusicDefinition TensionMusic;
	public MusicDefinition ExtremeTensionMusic;

	public float InitialSilenceTime = 30f;
	public float SilenceTime = 60f;

	public const int GamePlaylist = 1;
	public const int TensionPlaylist = 2;
	public const int ExtremeTensionPlaylist = 3;

	public void OnValidate()
	{
		foreach ( MusicDefinition music in GameMusic )
		{
			// Null slots in GameMusic are skipped, but GameMusic itself must be non-null or the
			// foreach throws.
			if ( music != null )
			{
				music.onValidate();
			}
		}
	}
}
