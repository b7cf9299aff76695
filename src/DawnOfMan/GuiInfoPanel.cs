/*
 * Base for info panels. Subclasses supply the body layout, title, icon and game action. setVisible
 * wraps the body in a one-column grid under a top bar, which holds the title, spacers, an optional
 * extra widget, an optional help button and a close button, and registers it with GuiManager. A
 * non-null mPanel means the panel is shown. close and hide remove it, and onClose clears mPanel
 * and notifies GameGuiManager. refresh rebuilds the body under the existing top bar.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public abstract class GuiInfoPanel
	{
		private GuiGridLayout mMainLayout;
		private GuiGridLayout mTopLayout;
		private Texture2D mIcon;
		private GuiPanel mPanel;

		public GuiInfoPanel()
		{
		}

		public void setVisible(Boolean visible)
		{
			// Removing any current panel first lets setVisible(true) be called again to rebuild
			// without stacking panels.
			hide();

			if (visible)
			{
				GuiLayout panelLayout = createLayout();

				GuiPanelFlags flags = GuiPanelFlags.Modal;
				GuiLayout titleExtra = getTitleExtra();

				mTopLayout = new GuiGridLayout(-1, GuiFlags.None);

				// The extra widget's width plus one inner margin, or zero when there is none.
				float titleExtraWidth = (titleExtra == null ? 0 : titleExtra.getWidth() + mTopLayout.getInnerMargin());

				mTopLayout.setOuterMargin(0);

				GuiLabel title = GuiUtil.createMenuTitle(getTitle(), GuiFlags.None);
				mTopLayout.add(title);

				// The width left after the title, one small icon and three inner margins is split
				// 5% before the extra widget and 95% after it. Example: body 600, title 200, icon
				// 32, margin 8, no extra gives 344, split as 17.2 and 326.8.
				float remainingWidth = panelLayout.getWidth() - title.getWidth() 
					- GuiConstants.getIconSize(GuiElementSize.Small)
					- mTopLayout.getInnerMargin() * 3 - titleExtraWidth;
				mTopLayout.add(new GuiSpacing(remainingWidth * 0.05f, 1));

				if (titleExtra != null)
				{
					mTopLayout.add(titleExtra);
				}

				mTopLayout.add(new GuiSpacing(remainingWidth * 0.95f, 1));

				string helpId = getHelpId();
				if (helpId != null)
				{
					// Shown only when getHelpId returns non-null. help closes this panel and opens
					// the help panel for that id.
					GuiButton helpButton = new GuiButton(GlobalResources.getIcon(Icon.Help), null, GuiElementSize.Small, new VoidCallback(help));
					mTopLayout.add(new GuiModifier(helpButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
				}
				GuiButton closeButton = new GuiButton(GuiManager.Instance.getSkin().getTexture(SkinTexture.CloseWindow), null, GuiElementSize.Small, new VoidCallback(close), 0, GuiFlags.CancelSound);
				mTopLayout.add(new GuiModifier(closeButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));

				mMainLayout = new GuiGridLayout(1, GuiFlags.None);
				mMainLayout.add(mTopLayout);
				mMainLayout.add(panelLayout);

				mPanel = GuiManager.Instance.createPanel(mMainLayout, AlignmentFlags.None, flags);
				// Runs when GuiManager reports the panel closed; clears mPanel so isVisible
				// becomes false.
				mPanel.setOnCloseCallback(new VoidCallback(onClose));
				mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
				mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
			}
		}

		public void close()
		{
			// Does nothing when no panel is shown.
			if (mPanel != null)
			{
				GuiManager.Instance.removePanel(mPanel);
				mPanel = null;
			}
		}

		private void help()
		{
			close();

			GameGuiManager.CurrentInstance.showHelpPanel(getHelpId());
		}

		private void onClose()
		{
			mPanel = null;
			GameGuiManager.CurrentInstance.onInfoPanelClosed();
		}

		private void hide()
		{
			if (mPanel != null)
			{
				GuiManager.Instance.removePanel(mPanel);
				mPanel = null;
			}
		}

		protected abstract GuiLayout createLayout();
		public abstract string getTitle();

		public abstract Texture2D getIcon();

		public abstract GameAction getGameAction();

		public void refresh()
		{
			// Reuses mTopLayout and mMainLayout, so setVisible(true) must have run first.
			mMainLayout.clear();
			mMainLayout.add(mTopLayout);
			mMainLayout.add(createLayout());
		}

		public Boolean isVisible()
		{
			return mPanel != null;
		}

		/// <summary>
		/// Returning null leaves the top bar without a help button.
		/// </summary>
		public virtual string getHelpId()
		{
			return null;
		}

		public virtual void update()
		{

		}

		public virtual GuiLayout getTitleExtra()
		{
			return null;
		}
	}
}
