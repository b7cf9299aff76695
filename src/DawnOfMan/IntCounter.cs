/*
 * Anything that can report a whole-number count through getCount.
 */
namespace DawnOfMan
{
	public interface IntCounter
	{
		int getCount();
	}
}
