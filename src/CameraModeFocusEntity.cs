/*
 * Orbits the camera around one PhysicalEntity. init clears the selection, hides the game UI and
 * sets a starting distance from the entity's size; update applies zoom, mouse-drag rotation and
 * key rotation, and updateCamera puts the camera on the orbit while keeping it above the terrain.
 * Control goes back through setInteractive when Escape is pressed or the entity is inactive, and
 * end shows the UI again. Zoom input is latched in update and cleared in fixedUpdate.
 */
using MeldeMex;
using UnityEngine;
using DawnOfMan;

public class CameraModeFocusEntity : CameraMode
{
	private float mVerticalRotation = -15f;
	private float mHorizontalRotation = 0f;
	private float mDistance = 15f;
	private float mZoomAxis;

	private Vector2 mLastMousePos;

	private const float MaxDistance = 40f;
	private const float FloorHeight = 1f;

	private PhysicalEntity mEntity;

	public CameraModeFocusEntity( GameCamera camera, PhysicalEntity entity ) : base( camera )
	{
		mEntity = entity;
	}

	public override void init()
	{
		TransientSingleton<Selection>.CurrentInstance.clear();
		TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible( false );

		Transform cameraTransform = mCamera.getTransform();
		// Temporary placement 10 units along +x, looking at the entity; updateCamera replaces it
		// on the next update while the entity is active.
		cameraTransform.position = mEntity.getPosition() + new Vector3( 10, 0, 0 );
		cameraTransform.forward = ( mEntity.getPosition() - cameraTransform.position ).normalized;

		if ( mEntity.isActive() )
		{
			// For example, a max half size of 2 gives a starting distance of 9, while an inactive
			// entity keeps the default of 15.
			mDistance = mEntity.getMaxHalfSize() * 2 + 5f;
		}
	}

	public override bool areSpeedControlsAvailable()
	{
		return true;
	}

	public override void end()
	{
		TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible( true );
	}

	public override void update( float timeStep )
	{
		if ( mEntity.isActive() )
		{
			updateCamera();

			// The axis is read only while the latch is zero, and is scaled by 10; a nonzero value
			// then holds until fixedUpdate clears it, so frames within one fixed step reuse it.
			if ( mZoomAxis == 0f )
			{
				mZoomAxis = Input.GetAxis( "Zoom" ) * 10.0f;
			}

			// zoom
			mDistance = Mathf.Clamp( mDistance - timeStep * mZoomAxis,
				mEntity.getMaxHalfSize() + 1f,
				MaxDistance );

			// rotation

			if ( Input.GetMouseButton( 0 ) || Input.GetMouseButton( 1 ) )
			{
				// Each pixel of mouse movement while either button is held turns the view 0.5
				// degrees, and mouse pitch is clamped to between -80 and 10 degrees.
				mHorizontalRotation += ( Input.mousePosition.x - mLastMousePos.x ) * 0.5f;
				mVerticalRotation = Mathf.Clamp( mVerticalRotation + ( Input.mousePosition.y - mLastMousePos.y ) * 0.5f, -80, 10 );
			}

			// Stored every frame, even with no button held, so a drag starts from the current
			// cursor position instead of jumping.
			mLastMousePos = Input.mousePosition;

			float keyRotationSpeed = 20f;

			if ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
			{
				// Holding either Shift key halves the key rotation rate from 20 to 10 degrees per
				// unit of timeStep.
				keyRotationSpeed *= 0.5f;
			}

			mHorizontalRotation += GameUtil.getInputAxis( GameAction.CameraMoveLeft, GameAction.CameraMoveRight ) * timeStep * keyRotationSpeed;
			mVerticalRotation += GameUtil.getInputAxis( GameAction.CameraMoveBack, GameAction.CameraMoveForward ) * timeStep * keyRotationSpeed;
		}

		// Also checked when the entity is inactive, so an inactive entity hands control back to
		// the interactive camera.
		if ( Input.GetKeyDown( KeyCode.Escape ) || !mEntity.isActive() )
		{
			mCamera.setInteractive();
		}
	}

	public override void fixedUpdate( float timeStep )
	{
		// Clears the latched zoom once per fixed step so update can read the axis again.
		mZoomAxis = 0f;
	}

	public void updateCamera()
	{
		Transform cameraTransform = mCamera.getTransform();

		// The camera looks back along the rotated forward vector and sits mDistance behind the
		// point at three quarters of the entity's height, so it always faces that point.
		Quaternion rotation = Quaternion.Euler( mVerticalRotation, mHorizontalRotation, 0 );
		cameraTransform.forward = -( rotation * Constants.Vector3Forward );
		cameraTransform.position = mEntity.getPosition() + mEntity.getHeight() * Constants.Vector3Up * 0.75f - cameraTransform.forward * mDistance;

		RaycastHit raycastHit;
		// Casts down from 200 units above the camera over 400 units against the terrain layer. If
		// the ground plus FloorHeight is above the camera, the camera is lifted to 1 unit over the
		// ground without changing its facing.
		if ( Physics.Raycast( new Ray( cameraTransform.position + Constants.Vector3Up * 200f, Constants.Vector3Down ),
			out raycastHit, 400f, TerrainConstants.TerrainLayerMask ) )
		{
			Vector3 floorPoint = raycastHit.point;

			if ( floorPoint.y + FloorHeight > cameraTransform.position.y )
			{
				cameraTransform.position = floorPoint + Constants.Vector3Up * FloorHeight;
			}
		}
	}
}
