/*
 * Drives the free camera. fixedUpdate gathers keyboard, middle-mouse and screen-edge input into
 * damped, clamped per-axis velocities, and update turns those into horizontal panning, height zoom
 * and yaw, clamps the camera to its bounds and keeps it on the floor. A call to focus sets a
 * target pose, and while that target is non-zero update moves towards it instead of reading input.
 * Nothing moves while a modal panel is open.
 */
using MeldeMex;
using UnityEngine;
using DawnOfMan;

public class CameraModeInteractive : CameraMode
{
	public const float DefaultHeight = 18.5f;

	private const float TranslationStep = 80;
	private const float RotationStep = 120;
	private const float ZoomStep = 60;

	/// <summary>
	/// Pitch in degrees, applied on init and used as the x angle of every focus rotation.
	/// </summary>
	private const float VerticalAngle = 25;

	/// <summary>
	/// These work as per-axis velocities in the range -1..1 (x sideways, z forward, y height),
	/// built up by input and decayed in fixedUpdate.
	/// </summary>
	private Vector3 mAcceleration = Constants.Vector3Zero;
	private float mRotationAcceleration = 0;
	
	private float mPreviousMouseX = 0;
	
	private float mZoomAxis = 0;

	public const float MinHeight = 10f;
	public const float MaxHeight = 27f;

	/// <summary>
	/// Velocities at or below this count as no movement, so the slowly decaying tail does not keep
	/// nudging the camera.
	/// </summary>
	private const float MinDisplacement = 0.001f; // in world units

	/// <summary>
	/// Zero means no focus is in progress; focus sets it and updateFocus resets it to zero on
	/// arrival.
	/// </summary>
	private Vector3 mFocusTarget = Constants.Vector3Zero;
	private Quaternion mRotationTarget;

	public CameraModeInteractive( GameCamera camera ) : base( camera )
	{
	}

	public override bool isInteractive()
	{
		return true;
	}

	public override bool areSpeedControlsAvailable()
	{
		return true;
	}

	public override void init()
	{
		// Keeps the current yaw but forces the pitch to VerticalAngle before placing the camera on
		// the floor.
		Vector3 eulerAngles = mCamera.getTransform().rotation.eulerAngles;
		eulerAngles.x = VerticalAngle;
		mCamera.getTransform().rotation = Quaternion.Euler( eulerAngles );
		
		mCamera.placeOnFloor();
	}

	public override void end()
	{
	}

	public override void fixedUpdate( float timeStep )
	{
		// Input gain per fixed step; for example, a 0.02 step gives 0.12 for translation and 0.2
		// for zoom and rotation.
		float translationStep = timeStep * 6;
		float zoomStep = timeStep * 10;
		float rotationStep = timeStep * 10;

		mAcceleration.x += GameUtil.getInputAxis( GameAction.CameraMoveLeft, GameAction.CameraMoveRight ) * translationStep;
		mAcceleration.z += GameUtil.getInputAxis( GameAction.CameraMoveBack, GameAction.CameraMoveForward ) * translationStep;

		// Positive zoom input lowers y, which update turns into a lower camera height.
		mAcceleration.y -= mZoomAxis * zoomStep;
		mAcceleration.y -= GameUtil.getInputAxis( GameAction.CameraZoomOut, GameAction.CameraZoomIn ) * zoomStep;

		mRotationAcceleration += GameUtil.getInputAxis( GameAction.CameraRotateLeft, GameAction.CameraRotateRight ) * rotationStep;
		
		// A middle-mouse drag rotates the view; each pixel moved since the previous fixed step
		// adds a tenth of rotationStep.
		float mouseXDiff = Input.mousePosition.x - mPreviousMouseX;
		if( Input.GetMouseButton( 2 ) && Mathf.Abs( mouseXDiff ) > Mathf.Epsilon )
		{
			mRotationAcceleration += rotationStep * mouseXDiff * 0.1f;
		}

		// Edge scrolling is off in the editor and applies only while the cursor is on screen; the
		// margin is 1% of the screen height, for example 10.8 pixels at 1080.
		if ( !UnityEngine.Application.isEditor )
		{
			float Margin = Screen.height * 0.01f;

			Vector3 mousePosition = Input.mousePosition;

			if ( mousePosition.x >= 0 && mousePosition.y >= 0 &&
				 mousePosition.y <= Screen.height && mousePosition.x <= Screen.width )
			{
				// Scroll Left
				if ( mousePosition.x < Margin )
				{
					mAcceleration.x -= translationStep;
				}
				else if ( mousePosition.x > ( Screen.width - Margin ) )
				{
					mAcceleration.x += translationStep;
				}

				// Scroll Up
				if ( mousePosition.y < Margin )
				{
					mAcceleration.z -= translationStep;
				}
				else if ( mousePosition.y > ( Screen.height - Margin ) )
				{
					mAcceleration.z += translationStep;
				}
			}
		}
		
		// Left Shift caps every velocity at 0.25 instead of 1, which slows the camera to a quarter
		// of its speed.
		float maxAccel = Input.GetKey( KeyCode.LeftShift ) ? 1f / 4f : 1f;
		
		// Damping runs after the input is added and before the clamp. For example, with
		// translationStep at 0.12, an x velocity of 1 with no new input falls to 0.88.
		mAcceleration.x = Mathf.Clamp( mAcceleration.x - mAcceleration.x * translationStep, -maxAccel, maxAccel );
		mAcceleration.z = Mathf.Clamp( mAcceleration.z - mAcceleration.z * translationStep, -maxAccel, maxAccel );
		mAcceleration.y = Mathf.Clamp( mAcceleration.y - mAcceleration.y * zoomStep, -maxAccel, maxAccel );
		mRotationAcceleration = Mathf.Clamp( mRotationAcceleration - mRotationAcceleration * rotationStep, -maxAccel, maxAccel );
		mZoomAxis = 0f;
		// Baseline for the next step's middle-mouse delta.
		mPreviousMouseX = Input.mousePosition.x;
	}

	public override void update( float timeStep )
	{
		bool transformChanged = false;
		
		// While a modal panel is open, the camera neither moves nor reads zoom input.
		if ( Singleton<GuiManager>.Instance.anyModalPanels() )
		{
		}
		else if ( mFocusTarget != Constants.Vector3Zero )
		{
			updateFocus( timeStep );
		}
		else
		{
			if ( mZoomAxis == 0f )
			{
				mZoomAxis = Input.GetAxis( "Zoom" );
			}
			
			float xAcceleration = mAcceleration.x;
			float zAcceleration = mAcceleration.z;

			float currentHeight = mCamera.getCurrentHeight();

			if ( Mathf.Abs( mAcceleration.y ) > MinDisplacement )
			{
				// Zoom is folded into forward motion: the height change divided by zoomStep is
				// added to the z velocity. For example, at a timeStep of 0.02 zoomStep is 1.2, so
				// a y velocity of -0.5 lowers a height of 20 to 19.4 and adds 0.5 forward. At the
				// height limits the change is zero, so nothing is added.
				float zoomStep = Mathf.Clamp( ZoomStep * timeStep, 0.01f, 100.0f );
				float nextHeight = Mathf.Clamp( currentHeight + mAcceleration.y * zoomStep, MinHeight, MaxHeight );

				zAcceleration += ( currentHeight - nextHeight ) / zoomStep;

				mCamera.setCurrentHeight( nextHeight );

				transformChanged = true;
			}

			Transform cameraTransform = mCamera.getTransform();
			
			if ( Mathf.Abs( zAcceleration ) > MinDisplacement )
			{
				// The flattened forward vector is not renormalized, so at the 25-degree pitch
				// forward panning runs at about 0.91 of the full speed.
				cameraTransform.position += new Vector3( cameraTransform.forward.x, 0, cameraTransform.forward.z ) * zAcceleration * timeStep * TranslationStep;
				transformChanged = true;
			}

			if ( Mathf.Abs( xAcceleration ) > MinDisplacement )
			{
				cameraTransform.position += new Vector3( cameraTransform.right.x, 0, cameraTransform.right.z ) * xAcceleration * timeStep * TranslationStep;
				transformChanged = true;
			}

			if ( Mathf.Abs( mRotationAcceleration ) > 0.01f )
			{
				// Yaw turns around world up through the camera's own position, so the view rotates
				// in place.
				cameraTransform.RotateAround( cameraTransform.position, new Vector3( 0, 1, 0 ), mRotationAcceleration * timeStep * RotationStep );
				transformChanged = true;
			}

			Vector3 boundsMin = mCamera.getBoundsMin();
			Vector3 boundsMax = mCamera.getBoundsMax();
			// Only x and z are clamped to the bounds; the height is left to zoom and placeOnFloor.
			cameraTransform.position = new Vector3(
				Mathf.Clamp( cameraTransform.position.x, boundsMin.x, boundsMax.x ),
				cameraTransform.position.y,
				Mathf.Clamp( cameraTransform.position.z, boundsMin.z, boundsMax.z ) );

			// Holding Left Control while panning skips placeOnFloor.
			if ( ( Mathf.Abs( zAcceleration ) > MinDisplacement || Mathf.Abs( xAcceleration ) > MinDisplacement ) && !Input.GetKey( KeyCode.LeftControl ) )
			{
				mCamera.placeOnFloor();
			}

			if ( transformChanged )
			{
				// Terrain occlusion is refreshed only when something moved this frame.
				mCamera.updateTerrainOcclusion();
			}
		}
	}

	public override void focus( Vector3 position, float distance, float rotation )
	{
		// For example, rotation 0 and distance 10 put the target 10 units towards -z of the
		// position, because the pitched forward vector is flattened and normalized before the
		// offset.
		mRotationTarget = Quaternion.Euler( VerticalAngle, rotation, 0 );
		mFocusTarget = position - MathUtil.flatten( mRotationTarget * Constants.Vector3Forward ).normalized * distance;
		mFocusTarget.y = mCamera.getPosition().y;

		RaycastHit raycastHit;
		// The ray has no layer mask, so the first collider hit below sets the height, which is
		// that hit plus the current zoom height.
		if ( Physics.Raycast( new Ray( mFocusTarget + Constants.Vector3Up * 1000, Constants.Vector3Down ), out raycastHit ) )
		{
			mFocusTarget.y = raycastHit.point.y + mCamera.getCurrentHeight();
		}
	}

	private void updateFocus( float timeStep )
	{
		Vector3 gap = mFocusTarget - mCamera.getPosition();
		float focusDelta = gap.magnitude;

		if ( focusDelta > 0.1f )
		{
			// Move towards focus target

			float speed = Mathf.Lerp( 5, 1000f, Mathf.Clamp01( focusDelta / 200f ) );
			// Speed rises linearly from 5 at zero distance to 1000 at 200 units or more; for
			// example, 100 units away gives 502.5. The step is capped at the remaining gap, so it
			// never overshoots.
			Vector3 movement = gap.normalized * Mathf.Min( speed * timeStep, focusDelta );

			mCamera.getTransform().position += movement;

			// if we're over the floor, go up / down to desired height

			RaycastHit raycastHit;
			if ( Physics.Raycast( new Ray( mCamera.getPosition() + Constants.Vector3Up * 1000, Constants.Vector3Down ), out raycastHit ) )
			{
				Vector3 newPosition = mCamera.getPosition();
				float minHeight = raycastHit.point.y + mCamera.getCurrentHeight();
				// The camera may stay above the floor height by up to a tenth of the remaining
				// distance, so it can fly high while far away and settle as it arrives.
				float maxHeight = minHeight + focusDelta * 0.1f;

				if ( newPosition.y < minHeight )
				{
					newPosition.y = minHeight;
					mCamera.setPosition( newPosition );
				}
				else if ( newPosition.y > maxHeight )
				{
					newPosition.y = maxHeight;
					mCamera.setPosition( newPosition );
				}
			}
		}

		// Rotate towards focus rotation

		float rotationDelta = Quaternion.Angle( mRotationTarget, mCamera.getRotation() );

		if ( rotationDelta > 0.1f )
		{
			// Turns by at most RotationStep, 120 degrees per unit of timeStep.
			mCamera.setRotation( Quaternion.RotateTowards( mCamera.getRotation(), mRotationTarget, timeStep * RotationStep ) );
		}
		
		// reached destination, end focus

		if ( focusDelta < 0.1f && rotationDelta < 0.1f )
		{
			// Once both the position and the rotation are within 0.1, the camera snaps to the
			// exact target pose, and the target is cleared so update goes back to reading input.
			mCamera.setPosition( mFocusTarget );
			mCamera.setRotation( mRotationTarget );

			mFocusTarget = Constants.Vector3Zero;
		}

		// Occlusion is refreshed every focus frame, even if nothing moved.
		mCamera.updateTerrainOcclusion();
	}
}
