/*
 * Kinds of projectile; None is the zero and default value.
 */
namespace DawnOfMan
{
	public enum ProjectileType
	{
		None,
		Rock,
		Arrow,
		Spear
	}
}
