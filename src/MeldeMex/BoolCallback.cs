/*
 * Parameterless test; LoadingStages treats a true result as that step finished.
 */
namespace MeldeMex
{
	public delegate bool BoolCallback();
}
