/*
 * Animal amount, min and max, gender and age; defaults zero or Count.
 */
namespace DawnOfMan
{
	public class AnimalDefinition
	{
		public int Amount = 0;
		public int Min = 0;
		public int Max = 0;
		public Gender Gender = Gender.Count;
		public Age Age = Age.Count;
	}
}
