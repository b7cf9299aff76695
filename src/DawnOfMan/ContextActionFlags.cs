/*
 * Bit flags a context action carries, each on its own bit from 0 to 30, so they combine with OR;
 * for example ShouldRepeat | DirectAllowed is 0x11.
 */
using System;

namespace DawnOfMan
{
	/// <summary>
	/// DirectAllowed (bit 4) and RequiresResource (bit 6) are where TreeEntity's
	/// (ContextActionFlags)0x50 expects them.
	/// </summary>
	[Flags]
	public enum ContextActionFlags
	{
		None = 0,
		ShouldRepeat = 1 << 0,
		RequiresOperational = 1 << 1,
		RequiresPriority = 1 << 2,
		PerformAnimation = 1 << 3,
		DirectAllowed = 1 << 4,
		ShouldHavePriority = 1 << 5,
		RequiresResource = 1 << 6,
		RepeaterAllowed = 1 << 7,
		Hidden = 1 << 8,
		RequiresColony = 1 << 9,
		RequiresSkill = 1 << 10,
		RequiresDiscovery = 1 << 11,
		RequiresFree = 1 << 12,
		RequiresOwner = 1 << 13,
		RequiresNotPlanted = 1 << 14,
		RequiresGrown = 1 << 15,
		RequiresAdult = 1 << 16,
		RequiresAnimals = 1 << 17,
		RequiresAliveAnimal = 1 << 18,
		RequiresDeadAnimal = 1 << 19,
		RequiresYoungAnimal = 1 << 20,
		RequiresExtractable = 1 << 21,
		RequiresRangedWeapon = 1 << 22,
		RequiresFish = 1 << 23,
		RequiresMud = 1 << 24,
		RequiresDamaged = 1 << 25,
		RequiresNoTension = 1 << 26,
		RequiresUse = 1 << 27,
		CancelableTask = 1 << 28,
		ProductionMeter = 1 << 29,
		/// <summary>
		/// Bit 30 is the last bit below the int base type's sign bit.
		/// </summary>
		TerrainCursorOnTarget = 1 << 30
	}
}
