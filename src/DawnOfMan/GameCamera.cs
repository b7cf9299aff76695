/*
 * Owns the main camera object and runs a switchable camera mode that does the actual steering.
 * init installs an interactive mode directly. After that, mode requests are queued: each update
 * first updates the current mode, then advances a one-second fade-out. When the fade-out
 * completes, it ends the old mode, initializes the queued one, and fades back in over another
 * second. The class also sets per-layer cull distances, and keeps a reference position and
 * direction for measuring how far the camera has moved or turned. It saves its transform and
 * height through serialization.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan
{
using MeldeMex;

public class GameCamera: TransientSingleton<GameCamera>, SelfSerializable
{
    private class State
    {
        /// <summary>
        /// Filled from the live transform just before saving and copied back after loading, so the
        /// saved pose follows the actual camera object.
        /// </summary>
        public SerializableTransform Transform;

        /// <summary>
        /// Snapshot taken by updateReferencePositionAndRotation; ReferenceRotation holds a forward
        /// vector rather than angles. The displacement and angle getters measure against this pair.
        /// </summary>
        public Vector3 ReferencePosition;
        public Vector3 ReferenceRotation;

        /// <summary>
        /// Height above the ground hit that placeOnFloor puts the camera at.
        /// </summary>
        public float CurrentHeight = 18.5f;
    }
    private State mState = new State();

    private GameObject mCameraObject;
    private Camera mCameraComponent;

    /// <summary>
    /// Only stored here and handed out through getBoundsMin and getBoundsMax.
    /// </summary>
    private Vector3 mBoundsMin;
    private Vector3 mBoundsMax;

    private CameraMode mCameraMode;

    /// <summary>
    /// Mode waiting for the fade-out to finish, or null when no switch is pending.
    /// </summary>
    private CameraMode mNextCameraMode;
    
    /// <summary>
    /// mModeTimer counts fade-in seconds after a switch, and mModeTransition counts fade-out
    /// seconds before it; 1 means complete for both.
    /// </summary>
    private float mModeTimer = 0f;
    private float mModeTransition = 0f;
    
    public GameCamera() {
        mCameraObject = ResourceUtil.instantiate<GameObject>("Main/Camera/PrefabMainCamera");

        mCameraObject.GetComponentInChildren<Antialiasing>().enabled = Settings.Instance.getAntiAliasing();

        mCameraObject.name = "GameCamera";

        mCameraComponent = mCameraObject.GetComponent<Camera>();
        
        mState.Transform = new SerializableTransform();

        mCameraComponent.useOcclusionCulling = true;
        mCameraComponent.allowHDR = false; // Needed to enable bloom 
        mCameraComponent.GetComponent<BloomAndFlares>().enabled = ExtraQualitySettingsBehaviour.Instance.getCurrent().Bloom;
        mCameraComponent.allowHDR = ExtraQualitySettingsBehaviour.Instance.getCurrent().Hdr;
        setDefaultLayerDistances();
    }

    public void setDefaultLayerDistances() {
        // Unity treats a zero entry as the far clip plane, so layers left unset are culled only by
        // the camera's far distance.
        float[] cullDistances = new float[32];
        // Most distances scale with the quality factor; for example, a factor of 0.5 culls humans
        // beyond 100 units. The two marker layers keep a fixed 150.
        float distanceFactor = ExtraQualitySettingsBehaviour.Instance.getCurrent().LayerDistanceFactor;
        cullDistances[GameConstants.HumansLayerIndex] = 200f * distanceFactor;
        cullDistances[GameConstants.AnimalsLayerIndex] = 250f * distanceFactor;
        cullDistances[GameConstants.FlyingAnimalsLayerIndex] = 400 * distanceFactor;
        cullDistances[GameConstants.StructuresLayerIndex] = 350f * distanceFactor;
        cullDistances[GameConstants.StructurePropsLayerIndex] = 200f * distanceFactor;
        cullDistances[GameConstants.MarkersLayerIndex] = 150f;
        cullDistances[GameConstants.BillboardMarkersLayerIndex] = 150f;
        cullDistances[TerrainConstants.SmallPropsLayerIndex] = 200f * distanceFactor;
        cullDistances[TerrainConstants.MediumPropsLayerIndex] = 300f * distanceFactor;
        cullDistances[TerrainConstants.LargePropsLayerIndex] = 400f * distanceFactor;
        mCameraComponent.layerCullDistances = cullDistances;
    }

    public void setPrimalVisionLayerDistances() {
        // Starts from all zeros, so only animals and small props get a 250-unit limit here, and
        // every other layer falls back to the far clip plane.
        float[] cullDistances = new float[32];
        cullDistances[GameConstants.AnimalsLayerIndex] = 250f;
        cullDistances[TerrainConstants.SmallPropsLayerIndex] = 250f;
        mCameraComponent.layerCullDistances = cullDistances;
    }
    
    public void initState(Vector3 position) {
        mCameraObject.transform.position = position + getInitialTransform();
        // Also fixes the reference pose at the new spot and refreshes terrain occlusion for that
        // viewpoint.
        updateReferencePositionAndRotation();
        updateTerrainOcclusion();
    }
    
    public void updateReferencePositionAndRotation() {
        mState.ReferencePosition = mCameraObject.transform.position;
        mState.ReferenceRotation = mCameraObject.transform.forward;
    }

    private Vector3 getInitialTransform()
    {
        Vector3 direction = mCameraObject.transform.forward;
        // The flattened direction is not renormalized, so the offset shrinks with pitch. A forward
        // of (0,-0.707,0.707) gives (0,0,-14.1) rather than 20 units back.
        direction.y = 0f;
        return -direction * 20f;
    }

    public float getDisplacementFromReferencePosition()
    {
        // Returns the length of the difference between the current and reference positions after
        // flattening both.
        return (getPosition().flatten() - mState.ReferencePosition.flatten()).magnitude;
    }

    public float getAngleFromReferenceRotation()
    {
        // Angle in degrees between the stored forward vector and the current one. Vector3.Angle
        // returns 0 to 180, so turning either way counts the same.
        return Vector3.Angle(mState.ReferenceRotation, mCameraObject.transform.forward);
    }
    
    public void init(Vector3 boundsMin, Vector3 boundsMax)
    {
        mBoundsMin = boundsMin;
        mBoundsMax = boundsMax;

        // Installed without queuing, so the first mode gets no fade. This must run before update
        // or fixedUpdate, which both use mCameraMode.
        mCameraMode = new CameraModeInteractive(this);
        mCameraMode.init();
    }

    public void setInteractive()
    {
        this.setCameraMode(new CameraModeInteractive(this));
    }

    public void setCameraModeFocusEntity(PhysicalEntity entity)
    {
        this.setCameraMode(new CameraModeFocusEntity(this, entity));
    }

    public void setCameraModeMilestone(Milestone milestone)
    {
        this.setCameraMode(new CameraModeMilestone(this, milestone));
    }

    private void setCameraMode(CameraMode cameraMode)
    {
        // A request of the same type as the queued mode is dropped and the running fade continues.
        // A different type replaces the queued mode and restarts both timers. The type of the
        // current mode is not checked.
        if (mNextCameraMode == null || mNextCameraMode.GetType() != cameraMode.GetType())
        {
            mNextCameraMode = cameraMode;
            mModeTransition = 0f;
            mModeTimer = 0f;
        }
    }
    
    public override void destroy()
    {
        base.destroy();
        // Destroys the Unity camera object alongside the singleton.
        Object.Destroy(mCameraObject);
    }

    public void fixedUpdate(float timeStep)
    {
        mCameraMode.fixedUpdate(timeStep);
    }

    public void update(float timeStep)
    {
        // With the clamp at 0.1, a mode switch always spans at least ten updates of fade-out.
        timeStep = Mathf.Min(timeStep, 0.1f); // Protection against large time steps when loading
        // The current mode updates before the switch is processed, so a mode that requests a
        // switch starts the fade-out in this same update.
        mCameraMode.update(timeStep);
        updateCameraMode(timeStep);
    }

    private void updateCameraMode(float timeStep)
    {
        GuiManager guiManager = GuiManager.Instance;

        if (mNextCameraMode != null)
        {
            mModeTransition += timeStep;
            // After a full second of fade-out, the old mode ends and the queued one starts.
            // mModeTransition is held at 1 so the screen is fully faded on the swap frame.
            if (mModeTransition >= 1f)
            {
                mCameraMode.end();
                mCameraMode = mNextCameraMode;
                mCameraMode.init();
                mNextCameraMode = null;
                mModeTransition = 1f;
            }
            guiManager.setFade(mModeTransition);
        }
        else
        {
            // After a swap, the fade runs from 1 down to 0 over one second; for example, 0.25 s in
            // gives a fade of 0.75. After that the fade is held at 0.
            mModeTimer += timeStep;
            if (mModeTimer <= 1f)
            {
                guiManager.setFade(1f - mModeTimer);
            }
            else
            {
                guiManager.setFade(0f);
            }
        }
    }
    
    public Vector3 getPosition()
    {
        return mCameraObject.transform.position;
    }
    
    public Vector3 getDirection()
    {
        return mCameraObject.transform.forward;
    }
    
    public Transform getTransform()
    {
        return mCameraObject.transform;
    }
    
    public Quaternion getRotation()
    {
        return mCameraObject.transform.rotation;
    }
    
    public void setPosition(Vector3 position)
    {
        mCameraObject.transform.position = position;
    }
    
    public void setRotation(Quaternion rotation)
    {
        mCameraObject.transform.rotation = rotation;
    }

    public Vector3 getFlatDirection()
    {
        Vector3 direction = mCameraObject.transform.forward;
        direction.y = 0f;
        return direction.normalized;
    }

    public void placeOnFloor()
    {
        RaycastHit raycastHit;
        // Casts downward from 100 units above the camera for 200 units against terrain and water,
        // so ground within 100 units above or below is found. On a miss the position is left
        // unchanged.
        bool didHit = Physics.Raycast(mCameraObject.transform.position + Constants.Vector3Up * 100f, Constants.Vector3Down, out raycastHit, 200f, TerrainConstants.TerrainLayerMask|TerrainConstants.WaterPlaneLayerMask);
        if (didHit)
        {
            Vector3 position = mCameraObject.transform.position;
            // Keeps x and z and sets y to the hit height plus CurrentHeight; for example, ground
            // at 3 gives y = 21.5 with the default height.
            mCameraObject.transform.position = new Vector3(position.x, raycastHit.point.y + mState.CurrentHeight, position.z);
        }
    }

    public void focus(PhysicalEntity physicalEntity)
    {
        // Focuses from 30 units away while keeping the current yaw, taken from the rotation's
        // euler y angle.
        mCameraMode.focus(physicalEntity.getPosition(), 30f, getRotation().eulerAngles.y);
    }

    public void focus(Vector3 position, float distance, float rotation)
    {
        mCameraMode.focus(position, distance, rotation);
    }
    
    public void focus(Vector3 position)
    {
        mCameraMode.focus(position, 30f, getRotation().eulerAngles.y);
    }
    
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
        // Copies the live transform into State first, so the saved data reflects the current pose.
        mState.Transform.copyFrom(mCameraObject.transform);

        serializer.serialize(mState, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
        deserializer.deserialize(mState, deserializerState);
        // Applies the loaded pose to the camera object. Bounds and modes are not in State, so they
        // keep their current values.
        mState.Transform.copyTo(mCameraObject.transform);
    }
    
    public void updateTerrainOcclusion()
    {
        TerrainManager.CurrentInstance.updateTerrainOclussion(mCameraObject.transform.position, mCameraObject.transform.forward);
    }

    public float getCurrentHeight()
    {
        return mState.CurrentHeight;
    }

    public void setCurrentHeight(float currentHeight)
    {
        mState.CurrentHeight = currentHeight;
    }

    public Vector3 getBoundsMin()
    {
        return mBoundsMin;
    }

    public Vector3 getBoundsMax()
    {
        return mBoundsMax;
    }

    public bool isInteractive()
    {
        return mCameraMode.isInteractive();
    }

    public bool areSpeedControlsAvailable()
    {
        // Speed controls are refused whenever time is really paused, as in the milestone mode,
        // before the current mode is asked.
        if (TimeManager.CurrentInstance.isRealPaused())
        {
            return false;
        }
        return mCameraMode.areSpeedControlsAvailable();
    }

    public bool isHdr()
    {
        return mCameraComponent.allowHDR;
    }

    public Camera getCameraComponent()
    {
        return mCameraComponent;
    }

    public GameObject getCameraObject()
    {
        return mCameraObject;
    }

    public bool isTransitioning()
    {
        // True from a mode request until the queued mode has been initialized.
        return mNextCameraMode != null;
    }
}
}
