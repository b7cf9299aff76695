/*
 * Ordered list of music tracks for MusicPlayer; getTracks hands out the live list, so MusicPlayer
 * copies it before removing tracks from its shuffle bag.
 */
using System.Collections.Generic;

namespace MeldeMex
{
	public class Playlist
	{
		private List<MusicDefinition> mEntries;

		public Playlist()
		{
			mEntries = new List<MusicDefinition>();
		}

		public void add(MusicDefinition music)
		{
			mEntries.Add(music);
		}

		public int getEntryCount()
		{
			return mEntries.Count;
		}

		public MusicDefinition getEntry(int i)
		{
			return mEntries[i];
		}

		public MusicDefinition getRandomTrack()
		{
			int index = RandomGenerator.Instance.range(0, mEntries.Count);
			return mEntries[index];
		}

		public List<MusicDefinition> getTracks()
		{
			return mEntries;
		}
	}
}
