/*
 * Presents an unlocked milestone as a short cinematic. init clears the selection, hides the game
 * UI, pauses the game and music, and letterboxes the screen. It then places the camera behind and
 * above a relevant entity and shows a modal title panel. update counts elapsed time and, after
 * eight seconds, asks the owning GameCamera to switch back to interactive mode. end runs when
 * GameCamera completes that switch and undoes what init changed, including removing the panel.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
public class CameraModeMilestone: CameraMode
{
    private GuiPanel mPanel;

    private Vector3 mTargetPosition;

    private Milestone mMilestone;

    /// <summary>
    /// Points forward and slightly downward, and is normalized so that multiplying by Distance
    /// gives an offset of exactly that length.
    /// </summary>
    private static readonly Vector3 Direction = new Vector3(0f, -0.3f, 1f).normalized;
    private const float Height = 5f;

    private const float Time = 8f;
    /// <summary>
    /// Seconds spent in this mode. Once the switch back has been requested it is set to -1, so
    /// update stops counting and does not request the switch again.
    /// </summary>
    private float mTime = 0f;

    private const float Distance = 50f;

    public CameraModeMilestone(GameCamera camera, Milestone milestone): base(camera)
    {
        mMilestone = milestone;
    }
    
    public override void init()
    {
        Selection.CurrentInstance.clear();
        GameGuiManager.CurrentInstance.setUiVisible(false);
        TimeManager.CurrentInstance.realPause();

        AudioSetup.Instance.PausedSnapshot.TransitionTo(1f);
                
        GuiManager.Instance.setLetterBox(0.15f);
        
        // Initial position
        Transform cameraTransform = mCamera.getTransform();
        // Frames the first entity of the milestone's relevant type, or the first structure when
        // the milestone names no type.
        PhysicalEntityType physicalEntityType = mMilestone.getRelevantPhysicalEntity();
        PhysicalEntity referenceEntity = null;
        if (physicalEntityType != null) {
            referenceEntity = EntityManager.CurrentInstance.getFirstEntity(physicalEntityType);
        } else {
            referenceEntity = EntityManager.CurrentInstance.getFirstEntity<Structure>();
        }
        // Steps back Distance units along Direction before the Height lift. For example, an entity
        // at (0,0,0) gives roughly (0, 14.4, -47.9) at this point, looking back toward the entity.
        cameraTransform.position=referenceEntity.getPosition()-CameraModeMilestone.Direction*CameraModeMilestone.Distance;
        cameraTransform.position+=CameraModeMilestone.Height*Constants.Vector3Up;
        cameraTransform.forward=CameraModeMilestone.Direction;
        
        GuiGridLayout panelLayout = new GuiGridLayout(1, GuiFlags.None);
        panelLayout.setInnerMargin(GuiConstants.getMargin());
        
        // Title
        string milestoneId = mMilestone.getId();
        GuiLabel title = new GuiLabel(StringList.get("milestone_" + milestoneId), GuiElementSize.Large, GuiFlags.AlignCenter|GuiFlags.WordWrap, float.MaxValue);
        title.setTextColor(GuiSettings.Instance.TextColor);
        panelLayout.add(title);
        
        // Message
        GuiLabel messageLabel = new GuiLabel(StringList.get("message_milestone_unlocked"), GuiElementSize.Medium, GuiFlags.AlignCenter|GuiFlags.WordWrap, float.MaxValue);
        messageLabel.setTextColor(GuiSettings.Instance.TextColorDark);
        panelLayout.add(messageLabel);
        
        panelLayout.add(new GuiSpacing(0f));
        
        // The panel is modal with no background and is anchored to the bottom edge; the handle is
        // kept so end can remove it.
        mPanel = GuiManager.Instance.createPanel(
            panelLayout,
            AlignmentFlags.Bottom,
            GuiPanelFlags.NoBackground|GuiPanelFlags.Modal
        );

        MusicPlayer.Instance.pause();
        SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.MilestoneSound);
    }

    public override void update(float timeStep)
    {
        if (mTime != -1f)
        {
            mTime += timeStep;

            // This only queues the switch; GameCamera keeps this mode running through its
            // one-second fade before calling end.
            if (mTime >= CameraModeMilestone.Time)
            {
                mCamera.setInteractive();
                mTime = -1f;
            }
        }
    }

    /// <summary>
    /// Reverses init step by step, so it relies on init having created mPanel.
    /// </summary>
    public override void end()
    {
        TimeManager.CurrentInstance.unpause();
        AudioSetup.Instance.DefaultSnapshot.TransitionTo(1f);
                    
        GameGuiManager.CurrentInstance.setUiVisible(true);
                
        GuiManager guiManager = GuiManager.Instance;
        guiManager.removePanel(mPanel);
        guiManager.setLetterBox(0f);
        MusicPlayer.Instance.unpause();
    }

    public override void fixedUpdate(float timeStep)
    {
    }
}
}
