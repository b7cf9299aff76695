/*
 * Entity type that copies its name and id from a tree reference.
 */
namespace DawnOfMan
{
	public class TreeEntityType : PhysicalEntityType
	{
		public TreeEntityType(TreeRef treeRef)
		{
			mName = treeRef.getName();
			mId = treeRef.getId();
		}
	}
}
