/*
 * Only None exists, which Task.getTaskIndicator returns by default.
 */
namespace DawnOfMan
{
	public enum TaskIndicator
	{
		None
	}
}
