/*
 * Forwards Unity's per-camera OnPostRender callback to GameManager's onPostRender.
 */
using UnityEngine;
using DawnOfMan;

public class CameraBehaviour : MonoBehaviour
{
	public void OnPostRender()
	{
		GameManager.Instance.onPostRender();
	}
}
