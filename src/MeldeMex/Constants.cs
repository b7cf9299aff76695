using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Shared values, kept as fields so hot code does not build them again on every use.
	/// </summary>
	public static class Constants
	{
		public const float TwoPi = Mathf.PI * 2.0f;
		public const float DegreesToRadians = Mathf.PI / 180.0f;
		public const float SqrtOfTwo = 1.41421356f;
		public const float inv1080pHeight = 1.0f / 1080.0f;

		public static readonly Vector2 Vector2Zero = new Vector2(0.0f, 0.0f);
		public static readonly Vector2i Vector2iZero = new Vector2i(0, 0);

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
		public static readonly Color ColorYellow = new Color(1.0f, 0.92f, 0.016f, 1.0f);
		public static readonly Color ColorOrange = new Color(1.0f, 0.5f, 0.0f, 1.0f);

		private static Texture2D mBlackTexture;

		/// <summary>
		/// An opaque 1x1 black texture, made on first use and shared.
		/// </summary>
		public static Texture2D getBlackTexture()
		{
			if (mBlackTexture == null)
			{
				mBlackTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				mBlackTexture.SetPixel(0, 0, ColorBlack);
				mBlackTexture.Apply();
			}

			return mBlackTexture;
		}

		// The values below match the ones in the game's GameplayConstants (in seconds, or as a
		// fraction of a full bank or morale bar).

		public static class BeingStateExtractingWater
		{
			public const float ExtractingTime = 10.0f;
		}

		public static class BeingStateFishing
		{
			public const float FishingTime = 75.0f;
		}

		public static class BeingStateGathering
		{
			public const float GatheringTime = 30.0f;
		}

		public static class BeingStateHarvesting
		{
			public const float HarvestTime = 75.0f;
		}

		public static class MilkingState
		{
			public const float MilkingTime = 50.0f;
		}

		public static class Fish
		{
			public const float ExtractionSpeed = 0.332f;
		}

		public static class Mud
		{
			public const float ExtractionSpeed = 0.332f;
		}

		public static class Morale
		{
			public const float HarvestStateMoraleLoss = 0.1f;
		}
	}
}
