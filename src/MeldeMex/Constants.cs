/*
 * Holds fixed numbers, vectors and colours, a lazily built black texture, and nested classes that
 * repeat DawnOfMan.GameplayConstants timings and rates under other names. All fields are const or
 * static readonly, so nothing here changes after class initialisation except the cached texture.
 */
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Shared values, kept as fields so hot code does not build them again on every use.
	/// </summary>
	public static class Constants
	{
		public const float TwoPi = Mathf.PI * 2.0f;
		public const float DegreesToRadians = Mathf.Deg2Rad;
		/// <summary>
		/// The square root of two, for example a unit step's diagonal length.
		/// </summary>
		public const float SqrtOfTwo = 1.41421356f;
		/// <summary>
		/// Copies GuiConstants.ReferenceHeightInv at compile time, so both names always hold the
		/// same value.
		/// </summary>
		public const float inv1080pHeight = GuiConstants.ReferenceHeightInv;

		/// <summary>
		/// Vector and Color are structs that C# cannot declare const, so these are static readonly
		/// instead.
		/// </summary>
		public static readonly Vector2 Vector2Zero = new Vector2(0.0f, 0.0f);
		public static readonly Vector2i Vector2iZero = Vector2i.Zero;

		public static readonly Vector3 Vector3Zero = new Vector3(0.0f, 0.0f, 0.0f);
		public static readonly Vector3 Vector3One = new Vector3(1.0f, 1.0f, 1.0f);
		public static readonly Vector3 Vector3Up = new Vector3(0.0f, 1.0f, 0.0f);
		public static readonly Vector3 Vector3Down = new Vector3(0.0f, -1.0f, 0.0f);
		public static readonly Vector3 Vector3Forward = new Vector3(0.0f, 0.0f, 1.0f);
		public static readonly Vector3 Vector3Right = new Vector3(1.0f, 0.0f, 0.0f);

		public static readonly Color ColorWhite = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		public static readonly Color ColorBlack = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		public static readonly Color ColorGray = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		public static readonly Color ColorRed = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		public static readonly Color ColorGreen = new Color(0.0f, 1.0f, 0.0f, 1.0f);
		public static readonly Color ColorBlue = new Color(0.0f, 0.0f, 1.0f, 1.0f);
		public static readonly Color ColorCyan = new Color(0.0f, 1.0f, 1.0f, 1.0f);
		/// <summary>
		/// Not pure yellow: green 0.92 and blue 0.016, the same value as Unity's Color.yellow.
		/// </summary>
		public static readonly Color ColorYellow = new Color(1.0f, 0.92f, 0.016f, 1.0f);
		public static readonly Color ColorOrange = new Color(1.0f, 0.5f, 0.0f, 1.0f);

		/// <summary>
		/// Null until the first getBlackTexture call.
		/// </summary>
		private static Texture2D mBlackTexture;

		/// <summary>
		/// An opaque 1x1 black texture, made on first use and shared.
		/// </summary>
		public static Texture2D getBlackTexture()
		{
			// Unity's overloaded null check also treats a destroyed texture as null, so a
			// destroyed one is built again here.
			if (mBlackTexture == null)
			{
				mBlackTexture = Util.createFlatTexture(ColorBlack);
			}

			return mBlackTexture;
		}

		// The game's GameplayConstants under the names its being states use.

		public static class BeingStateExtractingWater
		{
			/// <summary>
			/// Each nested constant takes the value of a GameplayConstants constant at compile
			/// time, so changing the source value updates it on the next build.
			/// </summary>
			public const float ExtractingTime = DawnOfMan.GameplayConstants.WaterExtractionTime;
		}

		public static class BeingStateFishing
		{
			public const float FishingTime = DawnOfMan.GameplayConstants.FishingTime;
		}

		public static class BeingStateGathering
		{
			public const float GatheringTime = DawnOfMan.GameplayConstants.GatheringTime;
		}

		public static class BeingStateHarvesting
		{
			public const float HarvestTime = DawnOfMan.GameplayConstants.HarvestingTime;
		}

		public static class MilkingState
		{
			public const float MilkingTime = DawnOfMan.GameplayConstants.MilkingTime;
		}

		public static class Fish
		{
			public const float ExtractionSpeed = DawnOfMan.GameplayConstants.FishingDecrease;
		}

		public static class Mud
		{
			public const float ExtractionSpeed = DawnOfMan.GameplayConstants.MudDecrease;
		}

		public static class Morale
		{
			public const float HarvestStateMoraleLoss = DawnOfMan.GameplayConstants.MoraleHarvestingDecay;
		}
	}
}
