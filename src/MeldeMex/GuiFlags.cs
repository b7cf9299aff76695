using System;

namespace MeldeMex
{
	/// <summary>
	/// 41 flags, so the enum is a long. Wide (bit 10), Narrow (bit 12) and SmallTexture (bit 14) sit where
	/// the numeric casts in the game's panels expect them.
	/// </summary>
	[Flags]
	public enum GuiFlags : long
	{
		None = 0,
		AutoSize = 1L << 0,
		AutoHeight = 1L << 1,
		CenterHorizontally = 1L << 2,
		CenterVertically = 1L << 3,
		AlignRight = 1L << 4,
		AlignBottom = 1L << 5,
		Background = 1L << 6,
		NoBackground = 1L << 7,
		Shadow = 1L << 8,
		Smooth = 1L << 9,
		Wide = 1L << 10,
		Vertical = 1L << 11,
		Narrow = 1L << 12,
		DisplayPercentage = 1L << 13,
		SmallTexture = 1L << 14,
		CancelSound = 1L << 15,
		LeftClickToggle = 1L << 16,
		NumbersOnRight = 1L << 17,
		Mosaic = 1L << 18,
		Rich = 1L << 19,
		UseTags = 1L << 20,
		SimpleCharacters = 1L << 21,
		WordWrap = 1L << 22,
		ShadowWhite = 1L << 23,
		ShadowDark = 1L << 24,
		SoundClick = 1L << 25,
		AnnounceChanges = 1L << 26,
		DontClickTemporaryTooltip = 1L << 27,
		HorizontalExpand = 1L << 28,
		NoPanel = 1L << 29,
		Value = 1L << 30,
		AlignCenter = 1L << 31,
		AlignHorizontal = 1L << 32,
		AlignVertical = 1L << 33,
		CenterHeight = 1L << 34,
		Centered = 1L << 35,
		FontBold = 1L << 36,
		HorizontalCenter = 1L << 37,
		HorizontalLeft = 1L << 38,
		InnerEdge = 1L << 39,
		Wrap = 1L << 40
	}
}
