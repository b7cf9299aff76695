/*
 * Which float game value is meant: camera distance moved or angle rotated.
 */
namespace DawnOfMan
{
	public enum FloatGameValue
	{
		CameraDistanceMoved,
		CameraAngleRotated
	}
}
