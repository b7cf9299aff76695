using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Draws what GameManager shows while a state is not ready, and the fade over a new state: a
	/// black fade, or the loading screen with its progress, the hint and, once loaded, the prompt
	/// for a key.
	/// </summary>
	public class ScreenRenderer
	{
		private float mTime = 0.0f;
		private GUIStyle mTextStyle;

		public void update(float timeStep)
		{
			// Drives the prompt's pulse.
			mTime += timeStep;
		}

		public void renderFade(float fade)
		{
			Color color = GUI.color;
			GUI.color = new Color(0.0f, 0.0f, 0.0f, fade);
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Constants.getBlackTexture());
			GUI.color = color;
		}

		public void renderLoading(Texture2D texture, bool loaded, float progress, string hint)
		{
			Rect screen = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
			GUI.DrawTexture(screen, Constants.getBlackTexture());
			if (texture != null)
			{
				GUI.DrawTexture(screen, texture, ScaleMode.ScaleAndCrop);
			}

			createStyle();
			Color color = GUI.color;

			// The hint sits above the bar, which spans the middle half of the screen at 90% of its
			// height.
			Rect bar = new Rect(Screen.width * 0.25f, Screen.height * 0.9f, Screen.width * 0.5f, GuiConstants.getAdjustedSize(8.0f));
			float textHeight = GuiConstants.getAdjustedSize(80.0f);
			GUI.Label(new Rect(bar.x, bar.y - textHeight - GuiConstants.getMargin(), bar.width, textHeight), hint, mTextStyle);

			if (loaded)
			{
				// Pulses between half and full opacity, one cycle every two seconds.
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.75f + 0.25f * Mathf.Sin(mTime * Mathf.PI));
				GUI.Label(new Rect(bar.x, bar.y - GuiConstants.getMargin(), bar.width, textHeight * 0.5f), StringList.get("loading_press_key"), mTextStyle);
			}
			else
			{
				GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
				GUI.DrawTexture(bar, Texture2D.whiteTexture);
				GUI.color = Constants.ColorWhite;
				GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(progress), bar.height), Texture2D.whiteTexture);
			}

			GUI.color = color;
		}

		private void createStyle()
		{
			// Made on first use, in the skin's normal font at the medium text size.
			if (mTextStyle == null)
			{
				mTextStyle = new GUIStyle(GUI.skin.label);
				mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Medium);
				mTextStyle.alignment = TextAnchor.LowerCenter;
				mTextStyle.wordWrap = true;
				mTextStyle.richText = true;
				mTextStyle.normal.textColor = Constants.ColorWhite;
				Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Normal).applyToStyle(mTextStyle);
			}
		}
	}
}
