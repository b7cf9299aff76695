/*
 * Entity type for work areas: fixed id work_area, caller's name, simple selection.
 */
using MeldeMex;


namespace DawnOfMan
{
	public class WorkAreaEntityType : PhysicalEntityType
	{
		public WorkAreaEntityType(string name)
		{
			mId = "work_area";
			mName = name;
		}

		public override SelectionMode getSelectionMode()
		{
			return SelectionMode.Simple;
		}
	}
}
