/*
 * Shows the task manager's tasks split into two scrolling grids under a workload percentage: tasks
 * that have at least one performer (active) and tasks that have none (pending). createMainLayout
 * builds the scroll containers and keeps them in fields. update replaces only their contents, so
 * createLayout must run first, and the workload label stays as it was built. Each task row has
 * buttons to select and focus a performer, focus the target, or cancel the task with a
 * right-click, after which a GUI refresh is requested.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
  public class GuiTasksPanel : GuiInfoPanel {

    private GuiScrollLayout mActiveTasksLayout,
      mPendingTasksLayout;
    private GuiGridLayout mMainLayout;
    /// <summary>
    /// The active grid uses 8 columns and the pending grid 11 (TasksPerRow + 3). The value 8 also
    /// drives getTaskLayoutWidth.
    /// </summary>
    private const int TasksPerRow = 8;

    public GuiTasksPanel() {
    }

    protected override GuiLayout createLayout() {
      mMainLayout = createMainLayout();
      return mMainLayout;
    }

    public override void update() {
      // The scroll containers persist; only their inner grids are swapped for freshly filtered
      // ones.
      mActiveTasksLayout.setElement(createTaskLayout(TasksPerRow, true));
      mPendingTasksLayout.setElement(createTaskLayout(TasksPerRow + 3, false));
    }

    public GuiGridLayout createMainLayout() {
      GuiGridLayout result = new GuiGridLayout(1, GuiFlags.None);
      result.setOuterMargin(0.0f);

      // Each scroll area's height is a quarter of the screen height at the moment the panel is
      // built.
      mActiveTasksLayout = new GuiScrollLayout(createTaskLayout(TasksPerRow, true), Screen.height * 0.25f, GuiFlags.Background);
      mPendingTasksLayout = new GuiScrollLayout(createTaskLayout(TasksPerRow + 3, false), Screen.height * 0.25f, GuiFlags.Background);

      //Workload.
      GuiLabel workLoadLabel = new GuiLabel(
        StringList.get("workload") + " " + Mathf.RoundToInt(TaskManager.CurrentInstance.getWorkLoad() * 100) + "%",
        GuiElementSize.Medium);
      workLoadLabel.setTooltip(StringList.get("tooltip_workload"));
      workLoadLabel.setTextColor(GuiSettings.Instance.TextColor);
      result.add(workLoadLabel);

      //Active tasks.
      result.add(createLabel(StringList.get("active_tasks")));
      result.add(mActiveTasksLayout);

      //Pending tasks.
      result.add(new GuiSpacing(1.0f, GuiConstants.getIconSize(GuiElementSize.Small)));
      result.add(createLabel(StringList.get("pending_tasks")));
      result.add(mPendingTasksLayout);

      return result;
    }

    public GuiLabel createLabel(string text) {
      GuiLabel result = new GuiLabel(text, GuiElementSize.Medium);
      result.setTextColor(GuiSettings.Instance.TextColor);
      return result;
    }

    private GuiGridLayout createTaskLayout(Task task) {
      // High-priority tasks tint all three buttons with HighPriorityTaskColor. Otherwise the
      // performer and focus buttons use ButtonIconColor and the task button uses IconColor.
      Color iconColor = task.isHighPriority() ? GuiSettings.Instance.HighPriorityTaskColor : GuiSettings.Instance.ButtonIconColor;
      Color secondaryIconColor = task.isHighPriority() ? GuiSettings.Instance.HighPriorityTaskColor : GuiSettings.Instance.IconColor;
      GuiGridLayout result = new GuiGridLayout(-1, GuiFlags.None);
      result.setOuterMargin(getTaskOuterMargin());
      result.setInnerMargin(0.0f);
      result.setBackground(GlobalResources.getUiImage(UiImage.BoxTask), BackgroundType.Mosaic);

      //Performers.
      EntityList<Human> performers = task.getPerformers();
      // A null or empty performer list adds no performer button, so the row holds only the task
      // and focus buttons.
      if (performers != null && performers.Count > 0) {
        Human human = performers[0];
        // A single performer shows its own icon and name. Several performers share the generic
        // humans icon, with a comma-separated tooltip built from each entry's string form. The
        // button still selects the first performer.
        if (performers.Count == 1) {
          string tooltip = human.getName() + "\n" + StringList.get("tooltip_performer");
          GuiButton humanButton = new GuiButton(human.getIcon(), tooltip, GuiElementSize.Small, onPerformer, human);
          result.add(new GuiModifier(humanButton, iconColor, ColorModifierType.ContentColor));
        }
        else {
          string humanTooltip = "";
          // The loop stops before the last performer so that the last name is appended without a
          // trailing comma, e.g. "A, B, C".
          for (int i = 0; i < (performers.Count - 1); i++) {
            humanTooltip += performers[i] + ", ";
          }
          humanTooltip += performers[performers.Count - 1];
          GuiButton humanButton = new GuiButton(GlobalResources.getIcon(Icon.Humans), humanTooltip, GuiElementSize.Small, onPerformer, human);
          result.add(new GuiModifier(humanButton, iconColor, ColorModifierType.ContentColor));
        }
      }

      //Task.
      string taskTooltip = task.getName() + "\n" + StringList.get("tooltip_task");
      // There is no left-click action; the task can only be cancelled through the right-click
      // callback.
      GuiButton taskButton = new GuiButton(task.getIcon(), taskTooltip, GuiElementSize.Small, null);
      taskButton.setRightClickCallback(onCancelTask, task);
      result.add(new GuiModifier(taskButton, secondaryIconColor, ColorModifierType.ContentColor));

      //Focus.
      GuiButton focusButton = new GuiButton(task.getTargetIcon(), task.getTargetDescription(), GuiElementSize.Small, onTargetFocus, task);
      result.add(new GuiModifier(focusButton, iconColor, ColorModifierType.ContentColor));
      return result;
    }

    /// <summary>
    /// Skips tasks pending destruction. With active set to true it keeps tasks with one or more
    /// performers, and with false it keeps tasks with none.
    /// </summary>
    private GuiGridLayout createTaskLayout(int layoutWidth, bool active) {
      GuiGridLayout result = new GuiGridLayout(layoutWidth, GuiFlags.None);
      result.setOuterMargin(GuiConstants.getMargin() * 0.5f);

      TaskManager taskManager = TaskManager.CurrentInstance;
      int taskCount = taskManager.getTaskCount();
      // The "no tasks" label appears only when the manager holds zero tasks. If tasks exist but
      // none pass the filter, for example all of them are active, the pending grid is simply
      // empty.
      if (taskCount > 0) {
        for (int i = 0; i < taskCount; i++) {
          Task task = taskManager.getTask(i);
          if (!TaskManager.CurrentInstance.isPendingDestruction(task)) {
            if ((task.getPerformerCount() == 0 && !active) || (task.getPerformerCount() > 0 && active != false)) {
              result.add(createTaskLayout(task));
            }
          }
        }
      }
      else {
        GuiLabel noTasksLabel = new GuiLabel(StringList.get("no_tasks"), GuiElementSize.Small);
        noTasksLabel.setTextColor(GuiSettings.Instance.TextColorDark);
        result.add(noTasksLabel);
      }

      // Both grids get this width, which is based on TasksPerRow, including the 11-column pending
      // grid.
      result.setWidth(getTaskLayoutWidth());
      return result;
    }

    /// <summary>
    /// The width is computed for 8 tasks, each taking three small icons plus twice its outer
    /// margin, plus half a margin per task. For example, with a 32 icon size and a margin of 8: 768
    /// + 32 + 32 = 832.
    /// </summary>
    private float getTaskLayoutWidth() {
      return ((float)TasksPerRow) * GuiConstants.getIconSize(GuiElementSize.Small) * 3.0f
        + ((float)TasksPerRow) * getTaskOuterMargin() * 2
        + GuiConstants.getMargin() * 0.5f * TasksPerRow;
    }

    private float getTaskOuterMargin() {
      return GuiConstants.getMargin() * 0.25f;
    }

    /// <summary>
    /// Hides the panel, then selects the human and moves the camera to its position.
    /// </summary>
    public void onPerformer(object obj) {
      setVisible(false);
      Human human = (Human) obj;
      Selection.CurrentInstance.select(human);
      GameCamera.CurrentInstance.focus(human.getPosition());
    }

    /// <summary>
    /// If the task has a target entity, it is selected and focused. Otherwise the camera moves to
    /// the task's own position without changing the selection. The panel is hidden in both cases.
    /// </summary>
    public void onTargetFocus(object obj) {
      Task task = (Task) obj;
      PhysicalEntity entity = task.getTargetEntity();
      if (entity != null) {
        Selection.CurrentInstance.select(entity);
        GameCamera.CurrentInstance.focus(entity.getPosition());
      }
      else {
        GameCamera.CurrentInstance.focus(task.getPosition());
      }
      setVisible(false);
    }

    /// <summary>
    /// The panel stays open. It does not rebuild its grids here and only asks the game GUI manager
    /// for a refresh.
    /// </summary>
    public void onCancelTask(object obj) {
      Task task = (Task) obj;
      TaskManager.CurrentInstance.cancelTask(task);
      GameGuiManager.CurrentInstance.requestRefresh();
    }

    public override string getTitle() {
      return StringList.get("tasks");
    }

    public override Texture2D getIcon() {
      return GlobalResources.getIcon(Icon.Tasks);
    }

    public override GameAction getGameAction() {
      return GameAction.OpenPanelTasks;
    }
  }
}
