/*
 * A callback that receives a Missile and a bool named hit.
 */
namespace DawnOfMan
{
	public delegate void MissileCallback(Missile missile, bool hit);
}
