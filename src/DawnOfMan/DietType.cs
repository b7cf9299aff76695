/*
 * Three diet kinds; Herbivore is zero, the default of an unset field.
 */
namespace DawnOfMan
{
	public enum DietType
	{
		Herbivore,
		Carnivore,
		Omnivore
	}
}
