/*
 * Exposes four mixer snapshots set on a prefab. Instance loads Audio/PrefabAudioSetup on first use
 * and caches its AudioSetup component. Unlike AudioList, it does not parent the object under a
 * shared root.
 */
using MeldeMex;
using UnityEngine;
using UnityEngine.Audio;

public class AudioSetup : MonoBehaviour
{
	private static AudioSetup mAudioSetup;

	public AudioMixerSnapshot DefaultSnapshot;
	public AudioMixerSnapshot PrimalVisionSnapshot;
	public AudioMixerSnapshot PausedSnapshot;
	public AudioMixerSnapshot MilestoneSnapshot;

	public static AudioSetup Instance
	{
		get
		{
			if( mAudioSetup == null )
			{
				var asGameObject = ResourceUtil.instantiate<GameObject>( "Audio/PrefabAudioSetup" );
				asGameObject.name = "AudioSetup";
				
				mAudioSetup = asGameObject.GetComponent<AudioSetup>();
			}
			
			return mAudioSetup;
		}
	}
}
