/*
 * Serializable sound settings edited in the Unity inspector. AudioDefinition holds a clip, mixer
 * group and volume; SfxDefinition adds alternative clips and virtual getters whose fixed defaults
 * SfxDefinition3D replaces with editable fields, and the delayed, animation and entity kinds add a
 * Delay returned by getDelay. check() reports clip import settings as visual warnings, and
 * onValidate lets subclasses fill the hidden Name from their animation, entity id or clip.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace MeldeMex
{
	[System.Serializable]
	public class AudioDefinition
	{
		/// <summary>
		/// Hidden from the inspector; the animation, entity and music subclasses overwrite it in
		/// onValidate.
		/// </summary>
		[HideInInspector]
		public string Name;
		public AudioClip Clip;
		public AudioMixerGroup MixerGroup;
		[Range(0, 1)]
		public float Volume = 0.5f;

		public AudioDefinition() { }

		/// <summary>
		/// A null clip is skipped. Clips over 20 seconds should be compressed in memory and those
		/// under 5 seconds decompressed on load, while lengths from 5 to 20 seconds get no
		/// load-type check; a 3 second clip left compressed in memory, for example, draws a
		/// warning.
		/// </summary>
		protected static void checkClip(AudioClip clip)
		{
			if (clip != null)
			{
				if (!clip.preloadAudioData)
					ErrorManager.visualWarning("Clip " + clip.name + " is not set to preload audio data");
				if (clip.loadInBackground)
					ErrorManager.visualWarning("Clip " + clip.name + " is set to load in background");
				if (clip.frequency != 44100)
					ErrorManager.visualWarning("Clip " + clip.name + " is " + clip.frequency + "hz, should be 44100");
				if (clip.length > 20f)
				{
					if (clip.loadType != AudioClipLoadType.CompressedInMemory)
						ErrorManager.visualWarning("Clip " + clip.name + " should be set to compressed in memory");
				}
				else if (clip.length < 5f)
				{
					if (clip.loadType != AudioClipLoadType.DecompressOnLoad)
						ErrorManager.visualWarning("Clip " + clip.name + " should be set to decompress on load");
				}
			}
		}

		public virtual void check()
		{
			checkClip(Clip);
		}

		public virtual void onValidate()
		{

		}
	}

	[System.Serializable]
	public abstract class SfxDefinition : AudioDefinition
	{
		[Range(1, 32)]
		public int MaxInstances = 10;
		public AudioClip[] AlternativeClips;

		protected SfxDefinition() : base() { }

		/// <summary>
		/// The base defaults are a priority of 200, no delay, custom rolloff with a zero range and
		/// pitch and volume ranges of exactly 1; only SfxDefinition3D and its subclasses expose
		/// these as fields.
		/// </summary>
		public virtual int getPriority()
		{
			return 200;
		}

		public virtual float getDelay()
		{
			return 0f;
		}

		public virtual AudioRolloffMode getRolloffMode()
		{
			return AudioRolloffMode.Custom;
		}

		public virtual FloatRange getRolloffRange()
		{
			return new FloatRange(0, 0);
		}

		public virtual FloatRange getPitchRange()
		{
			return new FloatRange(1, 1);
		}

		public virtual FloatRange getVolumeRange()
		{
			return new FloatRange(1, 1);
		}

		public override void check()
		{
			checkClip(Clip);
			// Each alternative clip gets the same checks as the main one.
			for (int i = 0; i < AlternativeClips.Length; ++i)
			{
				checkClip(AlternativeClips[i]);
			}
		}

		/// <summary>
		/// Falls back from the main clip's name to the first alternative's, then to "No Clip" when
		/// there are no alternatives.
		/// </summary>
		public override string ToString()
		{
			if (Clip != null)
			{
				return Clip.name;
			}
			else if (AlternativeClips.Length > 0)
			{
				return AlternativeClips[0].name;
			}
			else return "No Clip";
		}
	}

	[System.Serializable]
	public class SfxDefinition2D : SfxDefinition
	{
		public SfxDefinition2D() : base() { }
	}

	[System.Serializable]
	public class SfxDefinition3D : SfxDefinition
	{
		[Range(0, 100), Tooltip("Higher numbers indicate higher priority")]
		public int Priority = 50;
		public FloatRange PitchRange = new FloatRange(1, 1);
		public FloatRange VolumeRange = new FloatRange(1, 1);
		public AudioRolloffMode Rolloff = AudioRolloffMode.Linear;
		public FloatRange RolloffRange = new FloatRange(50, 200);

		public SfxDefinition3D() : base() { }

		public override AudioRolloffMode getRolloffMode()
		{
			return Rolloff;
		}

		public override FloatRange getRolloffRange()
		{
			return RolloffRange;
		}

		public override int getPriority()
		{
			return Priority;
		}

		public override FloatRange getPitchRange()
		{
			return PitchRange;
		}

		public override FloatRange getVolumeRange()
		{
			return VolumeRange;
		}
	}

	[System.Serializable]
	public class SfxDefinitionAmbient : SfxDefinition
	{
		[Range(0, 5)]
		public float MaxHeightVolumeFactor = 1;

		public SfxDefinitionAmbient() : base() { }
	}

	[System.Serializable]
	public class SfxDefinitionAnimation : SfxDefinition3D
	{
		public AnimationClip Animation;
		[Range(0, 10), Tooltip("Delay in seconds")]
		public float Delay = 0f;

		public SfxDefinitionAnimation() : base() { }

		public override float getDelay()
		{
			return Delay;
		}

		public override void onValidate()
		{
			if (Animation != null)
			{
				Name = Util.lowerCaseToCamelCase(Animation.name);
			}
		}
	}

	[System.Serializable]
	public class SfxDefinitionEntity : SfxDefinition3D
	{
		public string EntityId;
		[Range(0, 10), Tooltip("Delay in seconds")]
		public float Delay = 0f;

		public SfxDefinitionEntity() : base() { }

		public override float getDelay()
		{
			return Delay;
		}

		/// <summary>
		/// Copies EntityId every time, with no null check like the animation and music forms have.
		/// </summary>
		public override void onValidate()
		{
			Name = EntityId;
		}
	}

	[System.Serializable]
	public class SfxDefinitionEntityIdle : SfxDefinitionEntity
	{
		[Range(0, 1)]
		public float PlayChance = 0.05f;

		public SfxDefinitionEntityIdle() : base() { }
	}

	[System.Serializable]
	public class SfxDefinitionDelayed : SfxDefinition3D
	{
		[Range(0, 10), Tooltip("Delay in seconds")]
		public float Delay = 0f;

		public SfxDefinitionDelayed() : base() { }

		public override float getDelay()
		{
			return Delay;
		}
	}

	[System.Serializable]
	public class MusicDefinition : AudioDefinition
	{
		public MusicDefinition() : base() { }

		/// <summary>
		/// Name follows the clip's name through Util.lowerCaseToCamelCase and stays unchanged while
		/// no clip is set.
		/// </summary>
		public override void onValidate()
		{
			if (Clip != null)
			{ 
				Name = Util.lowerCaseToCamelCase(Clip.name);
			}
		}
	}
}
