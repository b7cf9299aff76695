/*
 * Presents a user-defined work area as a temporary, selectable entity. Its perimeter is shown
 * while the entity exists and hidden again by destroy. create builds the entity and runs init in
 * one step. init places the entity at the area's position and gives it a type named by the
 * localized "work_area" string. The context menu is fixed: remove, edit, and step to the previous
 * or next work area.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// User-defined work area.
	/// </summary>
	public class WorkAreaEntity : PhysicalEntity
	{
		private WorkArea mWorkArea;

		public WorkAreaEntity(WorkArea workArea)
		{
			mWorkArea = workArea;

			// The perimeter becomes visible as soon as the wrapper is constructed, even before
			// init runs.
			mWorkArea.setPerimeterVisible(true);
		}

		public static WorkAreaEntity create(WorkArea workArea)
		{
			WorkAreaEntity workAreaEntity = new WorkAreaEntity(workArea);

			workAreaEntity.init();

			return workAreaEntity;
		}

		public override void destroy()
		{
			base.destroy();

			// Runs after the base teardown and before the reference is dropped, since hiding needs
			// the work area.
			mWorkArea.setPerimeterVisible(false);

			mWorkArea = null;
		}

		public override void init()
		{
			mPhysicalEntitySaveState.Transform	= new SerializableTransform(mWorkArea.getPosition());
			setEntityType(new WorkAreaEntityType(MeldeMex.StringList.get("work_area")));
		}

		public override bool isTemporary()
		{
			return true;
		}

		public override bool isSelectable()
		{
			return true;
		}

		public override List<ContextAction> getContextActions()
		{
			ContextAction[] actions = {
				new ContextAction(ContextActionType.RemoveWorkArea, GameAction.Remove, 0),
				new ContextAction(ContextActionType.EditWorkArea),
				new ContextAction(ContextActionType.PreviousWorkArea, GameAction.PreviousWorkArea, 0),
				new ContextAction(ContextActionType.NextWorkArea, GameAction.NextWorkArea, 0)
			};

			return new List<ContextAction>(actions);
		}

		/// <summary>
		/// The name is always the generic localized label, and the subtitle below carries the
		/// specific area type.
		/// </summary>
		public override string getName()
		{
			return MeldeMex.StringList.get("work_area");
		}

		public override string getSubtitle()
		{
			return mWorkArea.getWorkAreaType().getName();
		}

		public override Texture2D getIcon()
		{
			return mWorkArea.getWorkAreaType().getIcon();
		}

		public WorkArea getWorkArea()
		{
			return mWorkArea;
		}

		/// <summary>
		/// Selection highlights the work area's own game object instead of one owned by this
		/// entity.
		/// </summary>
		public override GameObject getSelectionObject()
		{
			return mWorkArea.getGameObject();
		}
	}
}
