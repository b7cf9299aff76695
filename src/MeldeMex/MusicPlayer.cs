/*
 * Plays music from playlists registered under integer ids through one AudioSource, created on the
 * first play call. play and queueRandomTrack only store the next track, its playlist and a silence
 * delay; nothing is heard until update runs each frame, which fades out after stop, fades in after
 * unpause, or starts the queued track once the source is idle and the silence has run down, then
 * queues another from the current playlist.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MeldeMex
{
	public class MusicPlayer : Singleton<MusicPlayer>
	{
		MusicDefinition mCurrentTrack;
		MusicDefinition mNextTrack;
		Playlist mCurrentPlaylist;
		Playlist mNextPlaylist;
		float mSilenceTime;
		float mSilenceTimeLeft;
		AudioSource mAudioSource;
		bool mStopping = false;
		bool mResuming = false;
		bool mPaused = false;
		float mVolume = 1f;
		Dictionary<int, Playlist> mPlaylists = new Dictionary<int, Playlist>();
		/// <summary>
		/// Shuffle bag of tracks not yet played from mUnplayedPlaylist, so each track of a
		/// multi-track playlist is drawn once before the bag refills.
		/// </summary>
		List<MusicDefinition> mUnplayedTracks = null;
		Playlist mUnplayedPlaylist = null;

		public MusicPlayer() { }

		public void setPlaylist(int id, Playlist playlist)
		{
			if (mPlaylists.ContainsKey(id))
			{
				mPlaylists[id] = playlist;
			}
			else
			{
				mPlaylists.Add(id, playlist);
			}
		}

		public void setPlaylist(int id, MusicDefinition musicDefinition)
		{
			Playlist playlist = new Playlist();
			playlist.add(musicDefinition);
			setPlaylist(id, playlist);
		}

		/// <summary>
		/// silenceTime becomes the gap before every later track, while initialSilenceTime only
		/// delays the first; an unknown id or empty playlist queues nothing, though the source is
		/// still created.
		/// </summary>
		public void play(int playlistId, float silenceTime = 0f, float initialSilenceTime = 0f)
		{
			mSilenceTime = silenceTime;

			if (mAudioSource == null)
			{
				createSource();
			}
			Playlist playlist;
			if (mPlaylists.TryGetValue(playlistId, out playlist))
			{
				if (playlist.getEntryCount() > 0)
				{
					queueRandomTrack(playlist, initialSilenceTime);
				}
			}
		}

		void queueRandomTrack(Playlist playlist, float silenceTime)
		{
			if (playlist.getTracks().Count > 1)
			{
				if (mUnplayedTracks == null || mUnplayedTracks.Count == 0 || mUnplayedPlaylist != playlist)
				{
					mUnplayedTracks = new List<MusicDefinition>(playlist.getTracks());
					mUnplayedPlaylist = playlist;
				}
				int index = RandomGenerator.Instance.range(mUnplayedTracks.Count);
				MusicDefinition newTrack = mUnplayedTracks[index];
				// Avoids repeating the track that just played by taking the next entry, wrapping
				// round: with 3 unplayed tracks and index 2, entry 0 is used instead.
				if (newTrack == mCurrentTrack)
				{
					newTrack = mUnplayedTracks[(index + 1) % mUnplayedTracks.Count];
				}
				mUnplayedTracks.Remove(newTrack);
				queueTrack(playlist, newTrack, silenceTime);
			}
			else
			{
				queueTrack(playlist, playlist.getTracks()[0], silenceTime);
			}
		}

		void queueTrack(Playlist playlist, MusicDefinition nextTrack, float silenceTime)
		{
			int count = playlist.getEntryCount();
			if (count > 0)
			{
				mNextTrack = nextTrack;
				mNextPlaylist = playlist;
				mSilenceTimeLeft = silenceTime;
			}
		}

		public void stop()
		{
			// Without a source there is nothing to fade, so only the queued track is dropped.
			mStopping = mAudioSource != null;
			mResuming = false;
			mNextTrack = null;
		}

		public void update(float timeStep)
		{
			if (!mPaused)
			{
				float decrease = timeStep;
				// Fades out by timeStep per call: a volume of 0.5 with steps of 0.1 reaches about
				// zero after five calls and stops on the next, clearing the playlist so no new
				// track is queued.
				if (mStopping)
				{
					// A source exists here, since stop only starts a fade once play has created it.
					if (mAudioSource.volume >= decrease)
					{
						mAudioSource.volume -= decrease;
					}
					else
					{
						mAudioSource.Stop();
						mStopping = false;
						mCurrentTrack = null;
						mCurrentPlaylist = null;
					}
				}
				else if (mResuming)
				{
					if (mCurrentTrack != null)
					{
						float increase = mAudioSource.volume + decrease;
						// The fade-in target is the track's own volume scaled by the player
						// volume, e.g. 0.5 × 0.8 = 0.4.
						float fullVolume = mCurrentTrack.Volume * mVolume;
						if (increase >= fullVolume)
						{
							increase = fullVolume;
							mResuming = false;
						}
						mAudioSource.volume = increase;
					}
					else
					{
						mResuming = false;
					}
				}
				else if (mAudioSource != null && !mAudioSource.isPlaying)
				{
					if (mNextTrack != null)
					{
						if (mSilenceTimeLeft <= 0f)
						{
							mCurrentTrack = mNextTrack;
							mCurrentPlaylist = mNextPlaylist;
							mNextTrack = null;
							mAudioSource.outputAudioMixerGroup = mCurrentTrack.MixerGroup;
							mAudioSource.clip = mCurrentTrack.Clip;
							mAudioSource.volume = mCurrentTrack.Volume * mVolume;
							//Loop only if there's one track and no gap between them. If there are more, this gets redone each time we move to
							//the next track. If we just leave a time delay, we don't need this, as a new track will be queued once the time delay is over.
							mAudioSource.loop = mCurrentPlaylist.getEntryCount() == 1 && mSilenceTime == 0f;
							mAudioSource.Play();
						}
						else
						{
							mSilenceTimeLeft -= timeStep;
						}
					}
					else if (mCurrentPlaylist != null)
					{
						queueRandomTrack(mCurrentPlaylist, mSilenceTime);
					}
				}
			}
		}

		public void setVolume(float volume)
		{
			mVolume = volume;
			if (mAudioSource != null && mAudioSource.isPlaying)
			{
				// While nothing plays, the new volume takes effect when the next track starts in
				// update.
				mAudioSource.volume = mCurrentTrack.Volume * mVolume;
			}
		}

		public void pause()
		{
			if (mAudioSource != null && mAudioSource.isPlaying)
			{
				mAudioSource.Pause();
			}
			// While paused, update does nothing, so fades, silence countdowns and queued tracks
			// all wait.
			mPaused = true;
		}

		public void unpause()
		{
			if (mPaused)
			{
				if (mAudioSource != null && mCurrentTrack != null)
				{
					mAudioSource.UnPause();
					mAudioSource.volume = 0;
					mResuming = true;
				}
				mPaused = false;
			}
		}

		private void createSource()
		{
			GameObject gameObject = new GameObject();
			gameObject.name = "Music";
			mAudioSource = gameObject.AddComponent<AudioSource>();
			// Off so the clip starts only through update's explicit Play call; the object sits
			// under the SfxPlayer's audio-source parent.
			mAudioSource.playOnAwake = false;

			GameObject audioParent = Singleton<SfxPlayer>.Instance.getAudioSourcesParent();
			mAudioSource.transform.parent = audioParent.transform;
		}

		public Playlist getCurrentPlaylist()
		{
			return mCurrentPlaylist;
		}

		public bool isStopping()
		{
			return mStopping;
		}
	}
}
