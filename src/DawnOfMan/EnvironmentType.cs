/*
 * Two environments, Land and Air; Land is zero, the default.
 */
namespace DawnOfMan
{
	public enum EnvironmentType
	{
		Land,
		Air
	}
}
