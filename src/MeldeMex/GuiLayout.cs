using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// An element that holds other elements and passes events and updates on to them. Subclasses
	/// place the elements; this class draws the background and the arrows.
	/// </summary>
	public abstract class GuiLayout : GuiElement
	{
		private const float MosaicRatio = 0.25f;

		protected List<GuiElement> mElements = new List<GuiElement>();

		private List<GuiArrow> mArrows = new List<GuiArrow>();
		private Texture2D mBackground;
		private SkinTexture mSkinBackground;
		private bool mHasSkinBackground = false;
		private BackgroundType mBackgroundType = BackgroundType.Simple;

		public virtual void add(GuiElement element)
		{
			mElements.Add(element);
		}

		/// <summary>
		/// Arrows are drawn after the elements, between the elements they join.
		/// </summary>
		public void add(GuiArrow arrow)
		{
			mArrows.Add(arrow);
		}

		public virtual void insert(int index, GuiElement element)
		{
			mElements.Insert(index, element);
		}

		public virtual void addElements(GuiLayout layout)
		{
			mElements.AddRange(layout.mElements);
		}

		public void remove(int index)
		{
			mElements.RemoveAt(index);
		}

		public void clear()
		{
			mElements.Clear();
			mArrows.Clear();
		}

		public int getElementCount()
		{
			return mElements.Count;
		}

		public virtual void setInnerMargin(float margin)
		{
		}

		public virtual void setOuterMargin(float margin)
		{
		}

		/// <summary>
		/// A skin texture is fetched at draw time, so it follows the screen size.
		/// </summary>
		public void setBackground(SkinTexture background, BackgroundType backgroundType = BackgroundType.Simple)
		{
			mSkinBackground = background;
			mHasSkinBackground = true;
			mBackgroundType = backgroundType;
		}

		public void setBackground(Texture2D background, BackgroundType backgroundType = BackgroundType.Simple)
		{
			mBackground = background;
			mHasSkinBackground = false;
			mBackgroundType = backgroundType;
		}

		public override void render()
		{
			renderBackground();
		}

		public override void onEvent()
		{
			// Indexed, as a click may rebuild this layout.
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].onEvent();
			}
		}

		public override void update(float timeStep)
		{
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].update(timeStep);
			}
		}

		/// <summary>
		/// Without a background of its own, a layout flagged Background gets the skin's layout box
		/// stretched over it.
		/// </summary>
		protected void renderBackground()
		{
			Texture2D background = mBackground;
			BackgroundType backgroundType = mBackgroundType;

			if (mHasSkinBackground)
			{
				background = Singleton<GuiManager>.Instance.getSkin().getTexture(mSkinBackground);
			}
			else if (background == null && hasAnyFlag(GuiFlags.Background))
			{
				background = Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.BoxLayout);
				backgroundType = BackgroundType.Simple;
			}

			if (background == null)
			{
				return;
			}

			switch (backgroundType)
			{
				case BackgroundType.Simple:
					GUI.DrawTexture(mRect, background);
					break;
				case BackgroundType.Mosaic:
					Util.renderMosaicTexture(mRect, background, MosaicRatio);
					break;
				case BackgroundType.HorizontalMosaic:
					Util.renderHorizontalMosaicTexture(mRect, background, MosaicRatio);
					break;
			}
		}

		protected void renderArrows()
		{
			for (int i = 0; i < mArrows.Count; i++)
			{
				mArrows[i].render();
			}
		}
	}
}
