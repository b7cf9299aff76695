/*
 * Three tree model variants with values 0 to 2: normal, harvested, diseased.
 */
namespace DawnOfMan
{
	public enum TreeModelType
	{
		Normal,
		Harvested,
		Diseased
	}
}
