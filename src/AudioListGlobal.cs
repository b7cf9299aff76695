/*
 * Holds the menu-level audio: the title music, the common button sounds and the title playlist id
 * 0, which sits below the game playlist ids 1 to 3.
 */
using System;
using MeldeMex;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class AudioListGlobal : AudioList<AudioListGlobal>
{
	// Music
	[Header( "Music" )]
	public MusicDefinition TitleMusic;

	// Sound
	[Header( "Sound" )]
	public SfxDefinition2D Click;
	public SfxDefinition2D Cancel;
	public SfxDefinition2D Toggle;
	public SfxDefinition2D ButtonEnter;
	public SfxDefinition2D GameStart;

	// Playlist
	public const int TitlePlaylist = 0;
}
