using System;

namespace DawnOfMan
{
	/// <summary>
	/// 52 flags, so a long. The five resource categories take the low five bits
	/// (EntityType.getCategoryFlags); flags that may reach EntityTypeManager's cache, keyed by the
	/// flags cast to int, sit below bit 32.
	/// </summary>
	[Flags]
	public enum EntityFlags : long
	{
		None = 0,
		Food = 1L << 0,
		Drink = 1L << 1,
		Clothing = 1L << 2,
		Material = 1L << 3,
		Tool = 1L << 4,
		Storage = 1L << 5,
		Shelter = 1L << 6,
		Restplace = 1L << 7,
		Fireplace = 1L << 8,
		Well = 1L << 9,
		Mine = 1L << 10,
		Wall = 1L << 11,
		Gate = 1L << 12,
		Watchtower = 1L << 13,
		Bridge = 1L << 14,
		Edible = 1L << 15,
		RawEdible = 1L << 16,
		Cookable = 1L << 17,
		HerbivoreEdible = 1L << 18,
		Alcoholic = 1L << 19,
		EmergencyFoodSource = 1L << 20,
		Heavy = 1L << 21,
		VeryHeavy = 1L << 22,
		Untradeable = 1L << 23,
		EraTech = 1L << 24,
		ConfirmResearch = 1L << 25,
		Unbuildable = 1L << 26,
		IgnoreLimits = 1L << 27,
		NoHelp = 1L << 28,
		Domestic = 1L << 29,
		Commensal = 1L << 30,
		Draught = 1L << 31,
		Defender = 1L << 32,
		Retaliates = 1L << 33,
		AttackWhenHungry = 1L << 34,
		ZealousOfYoung = 1L << 35,
		LargeBloodParticles = 1L << 36,
		OveheadAnimation = 1L << 37,
		PulledByAnimal = 1L << 38,
		PullWithRope = 1L << 39,
		Circular = 1L << 40,
		NoCollision = 1L << 41,
		HemisphereCollision = 1L << 42,
		MultiMesh = 1L << 43,
		FakeDoors = 1L << 44,
		SnapPartsToFloor = 1L << 45,
		WaterPlacement = 1L << 46,
		VisibleStorage = 1L << 47,
		CraftingAnimation = 1L << 48,
		ContinousByDefault = 1L << 49,
		EnableContinousRecipes = 1L << 50,
		RemoveConstructionResources = 1L << 51
	}
}
