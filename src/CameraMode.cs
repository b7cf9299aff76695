/*
 * Base for the camera behaviours that hold the GameCamera they control. Subclasses implement init,
 * end, the per-frame update and the fixed-step fixedUpdate, and may opt in to interactivity, speed
 * controls and focusing, which are off or do nothing by default.
 */
using UnityEngine;
using DawnOfMan;

public abstract class CameraMode
{	
	protected GameCamera mCamera;
	
	public CameraMode( GameCamera camera )
	{
		mCamera = camera;
	}

	public abstract void init();
	public abstract void end();
	public abstract void update( float timeStep );
	
	public abstract void fixedUpdate( float timeStep );

	public virtual bool isInteractive()
	{
		return false;
	}
	
	public virtual bool areSpeedControlsAvailable()
	{
		return false;
	}

	public virtual void focus( Vector3 position, float distance, float rotation )
	{
	}
}
