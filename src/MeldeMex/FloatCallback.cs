/*
 * Parameterless callback that returns a float each time it is invoked.
 */
namespace MeldeMex
{
	public delegate float FloatCallback();
}
