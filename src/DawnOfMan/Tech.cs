/*
 * An entity that needs no updates and has nothing to release.
 */
namespace DawnOfMan
{
	public class Tech : Entity
	{
		public Tech() {}

		public override void destroy()
		{
		}

		public override bool hasToUpdate()
		{
			return false;
		}
	}
}
