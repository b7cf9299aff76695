/*
 * Three exclusive states; Available is zero, so it is the default value.
 */
namespace DawnOfMan
{
	public enum MinableState
	{
		Available,
		MineBuilt,
		SurfaceExhausted
	}
}
