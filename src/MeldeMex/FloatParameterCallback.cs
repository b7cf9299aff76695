/*
 * Callback that receives one float value and returns nothing.
 */
namespace MeldeMex
{
	public delegate void FloatParameterCallback(float value);
}
