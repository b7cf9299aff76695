/*
 * Singleton sound-effect player owning a fixed pool of slots: play2D and play3D filter requests,
 * the private play picks a slot, and update advances every slot's delays and fades each frame.
 * Returned ids are slot indices used later by stop and setVolume. A global volume and a game speed
 * live here and are read by the slots.
 */
using UnityEngine;

namespace MeldeMex
{
	public class SfxPlayer : Singleton<SfxPlayer>
	{
		/// <summary>
		/// All Slots entries are filled in the constructor, so the array has no null entries.
		/// </summary>
		private SfxPlayerSlot[] mSlots = new SfxPlayerSlot[Slots];
		private Camera mCamera;
		private GameObject mParentObject;

		private float mVolume;

		private float mGameSpeed = 1.0f;

		public const int Slots = 32;
		public const int InvalidId = -1;

		public SfxPlayer ()
		{
			GameObject parent = getAudioSourcesParent();
			int count = mSlots.Length;
			for (int i = 0; i < count; i++)
			{
				mSlots[i] = new SfxPlayerSlot(this, parent, i);
			}
		}

		private int play (SfxDefinition sfxDefinition, Vector3 position, float spatialBlend, float volume, AudioFlags flags, float fadeTime)
		{
			// A per-definition cap; with MaxInstances 2 and two copies playing and not fading out,
			// a third request returns InvalidId.
			if (countInstances(sfxDefinition) >= sfxDefinition.MaxInstances)
			{
				return InvalidId;
			}

			int count = mSlots.Length;
			for (int i = 0; i < count; i++)
			{
				if (mSlots[i].isFree())
				{
					mSlots[i].play(sfxDefinition, position, spatialBlend, mVolume, flags, fadeTime);
					return i;
				}
			}

			// Before dropping the sound, see if there is a slot playing a lower priority sound
			const int invalidSlot = -1;
			int lowestPrioritySlot = invalidSlot;
			int lowestPriority = int.MaxValue;
			// Steals the non-looping slot with the smallest priority number; strict less-than
			// keeps the first slot on ties.
			for (int i = 0; i < count; i++)
			{
				// Don't bother loopers
				if (mSlots[i].isLooping() == false)
				{
					SfxDefinition def = mSlots[i].getDefinition();
					if (def != null)
					{
						int priority = mSlots[i].getDefinition().getPriority();
						if (priority < lowestPriority)
						{
							lowestPrioritySlot = i;
							lowestPriority = priority;
						}
					}
				}
			}
			if (lowestPrioritySlot != invalidSlot)
			{
				mSlots[lowestPrioritySlot].play(sfxDefinition, position, spatialBlend, mVolume, flags, fadeTime);
				return lowestPrioritySlot;
			}


			// We don't have a free slot, so drop the request
			return InvalidId;
		}

		public int play2D (SfxDefinition sfxDefinition, AudioFlags flags = AudioFlags.None, float fadeTime = 1.0f)
		{
			const float spread = 0f;
			if (sfxDefinition != null)
			{
				if (sfxDefinition.Clip != null)
				{
					return play(sfxDefinition, Constants.Vector3Zero, spread, mVolume, flags, fadeTime);
				}
			}
			return InvalidId;
		}

		public int play3D(SfxDefinition sfxDefinition, Vector3 position, AudioFlags flags = AudioFlags.None, float fadeSpeed = 1f)
		{
			if (sfxDefinition != null)
			{
				if (sfxDefinition.Clip != null)
				{
					float maxDistance = sfxDefinition.getRolloffRange().Max;

					// Loops always play; other sounds beyond the rolloff maximum are dropped, e.g.
					// max 20 and a sound 25 away gives 625, which is not below 400. mCamera must
					// be set through setCamera first.
					if ((flags & AudioFlags.Loop) != 0 || (position - mCamera.transform.position).sqrMagnitude < maxDistance * maxDistance)
					{
						return play(sfxDefinition, position, 1, mVolume, flags, fadeSpeed);
					}

					return InvalidId;
				}
			}
			return InvalidId;
		}

		public void stop (int slotIndex, AudioFlags flags = AudioFlags.None, float fadeSpeed = 1.0f)
		{
			int count = mSlots.Length;
			// InvalidId is ignored, so a failed play result can be passed straight in.
			if (slotIndex != InvalidId)
				mSlots[slotIndex].stop(flags, fadeSpeed);
						
		}
        

		public void setVolume(int slotIndex, float volume)
		{
			// Throws GameException unless the slot is currently playing.
			if (!mSlots [slotIndex].isPlaying ())
				throw new GameException ("Slot is not playing: " + slotIndex);

			// The per-sound volume is multiplied by the global volume.
			mSlots [slotIndex].setVolume (mVolume * volume);
		}

		private int countInstances (SfxDefinition sfxDefinition)
		{
			int count = mSlots.Length;
			int instances = 0;

			for (int i = 0; i < count; i++)
			{
				SfxPlayerSlot slot = mSlots[i];
				// Sounds fading out are not counted, so a new copy may start while an old one
				// fades away.
				if (slot.isPlaying() && slot.getDefinition() == sfxDefinition && !slot.isFadingOut())
				{
					instances++;
				}
			}

			return instances;
		}

		//-----------------------//
		// GLOBAL PARAMS CONTROL //
		//-----------------------//
		public void setVolume (float volume)
		{
			mVolume = volume;
		}

		public void stopAllLoopingSounds()
		{
			int count = mSlots.Length;
			for (int i = 0; i < count; i++)
			{			
				// Loopers fade out over one second; other busy slots are cleared, dropping a
				// pending delay and their definition.
				if (mSlots[i].isLooping())
				{
					mSlots[i].stop(AudioFlags.Fade, 1);
				}
				else if (!mSlots[i].isFree())
				{
					mSlots[i].clear();
				}
			}
		}

		public void onTimeScaleChanged (float gameSpeed)
		{
			// Slots read this through getGameSpeed to scale their start delays.
			mGameSpeed = gameSpeed;
		}

		public float getGameSpeed ()
		{
			return mGameSpeed;
		}

		public void update (float timeStep)
		{
			int count = mSlots.Length;
			for (int i = 0; i < mSlots.Length; i++)
			{
				// Must run every frame for delays and fades to progress.
				mSlots[i].update(timeStep);
			}
		}

		public GameObject getAudioSourcesParent()
		{
			// Created lazily; the constructor calls this before any slot exists.
			if (mParentObject == null)
			{
				mParentObject = new GameObject();
				mParentObject.name = "AudioSources";
			}

			return mParentObject;
		}

		public void setCamera (Camera camera)
		{
			mCamera = camera;
		}
	}
}
