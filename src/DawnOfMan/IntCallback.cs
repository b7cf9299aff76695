/*
 * A callback that takes no arguments and returns an int.
 */
namespace DawnOfMan
{
	public delegate int IntCallback();
}
