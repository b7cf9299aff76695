/*
 * Builds a modal list of savegame files for loading or saving, one clickable row per file, plus a
 * leading new-save row in save mode, and reports the chosen filename through the selection
 * callback. Rows for real saves start disabled with a black placeholder image. The first five
 * entries read their metadata and screenshot during init, and a background thread reads metadata
 * for the rest one at a time. It hands each entry to update, which applies the screenshot and text
 * before the thread moves on. Delete and cancel handlers set a flag, and the next update call
 * rebuilds the panel by running init again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Threading;
using MeldeMex;

namespace DawnOfMan
{
    public class GuiLoadSavePanel 
    {		
		/// <summary>
		/// Tag given to the new-save row's button; onSaveSelected compares the clicked tag against
		/// it to tell that row apart from an existing file.
		/// </summary>
		private const string NewSave = "[NEWSAVE]";
		/// <summary>
		/// Count of leading entries that init loads directly; loadThread starts its index at this
		/// value, so those entries are not loaded twice.
		/// </summary>
		private const int PreloadedSaves = 5;
		private const float EntryMargin = 4;
		private const float EntryInnerMargin = 16;
		private const float ScreenshotHeight = 108;
		private const float EntryHeight = 140;
		private const int EntryCount = 5;

		private GuiSaveNameDialog mSaveNameDialog;		
		private GuiConfirmDialog mConfirmDialog;		
		private VoidParameterCallback mOnSelectedCallback;
		private VoidCallback mOnBackCallback;
		private LoadSaveMode mMode;
		private LoadEntry[] mEntries;
		/// <summary>
		/// Single hand-off slot between loadThread and update: the thread stores an entry whose
		/// metadata it has read, and update loads its screenshot and clears the slot, which lets
		/// the thread continue.
		/// </summary>
		private LoadEntry mPendingTextureLoad;
		/// <summary>
		/// Filename tag of the last clicked row; in save mode it becomes the chosen name with
		/// ".sav" appended.
		/// </summary>
		private string mSelectedSave = null;
		/// <summary>
		/// Set by the cancel and delete handlers; update consumes it and calls init to rebuild the
		/// list.
		/// </summary>
		private bool mRecreatePanel = false;
		private Vector2 mScrollLayoutSize;
		/// <summary>
		/// Cleared by onSaveSelected and close so that loadThread stops at its next loop check.
		/// </summary>
		private bool mRunLoadThread = false;
		/// <summary>
		/// Delete buttons of the current rows, kept so a row click can be tested against their
		/// bounds.
		/// </summary>
		private List<GuiButton> mDeleteButtons = new List<GuiButton>();
		private GuiPanel mPanel;

        public GuiLoadSavePanel(LoadSaveMode mode, VoidParameterCallback onSelectedCallback, VoidCallback onBackCallback)
        {
            mMode = mode;
			mOnSelectedCallback = onSelectedCallback;
            mOnBackCallback = onBackCallback;
        }

        /// <summary>
        /// Rebuilds the whole panel from the current file list. It can run again through update
        /// after a delete or a cancel, so it clears the selection and frees the textures of the
        /// previous entries before replacing them.
        /// </summary>
        public void init()
        {
			mSelectedSave = null;
			mScrollLayoutSize = GuiConstants.getAdjustedSize(new Vector2(1160, 716));			
			var scrollContent = new GuiGridLayout(1);
			scrollContent.setInnerMargin(0);

			var itemSize = new Vector2(getEntryWidth(), GuiConstants.getAdjustedSize(EntryHeight));
			var loadLayout = new GuiGridLayout(1);
			loadLayout.setOuterMargin(0);
			loadLayout.setInnerMargin(GuiConstants.getAdjustedSize(EntryMargin));

			destroyEntries();

			var files = filterFiles(MeldeMex.Singleton<SavegameManager>.Instance.getFiles());
			if(files != null)
			{
				mEntries = new LoadEntry[files.Length];
				for(int i = 0; i < files.Length; i++)
				{
					mEntries[i] = new LoadEntry(files[i]);
				}
			}
			else
			{
				mEntries = new LoadEntry[0];
			}

			if(mMode == LoadSaveMode.Save)
			{
				addEntry(null, StringList.get("new_save"), "", "", NewSave, Constants.getBlackTexture(), itemSize, loadLayout, mEntries.Length == 0); 
			}

			mDeleteButtons.Clear();
			if(mEntries.Length > 0)
			{
				for(int i = 0; i < mEntries.Length; i++)
				{
					var loadEntry = mEntries[i];
					addEntry(loadEntry, loadEntry.getTitle(), loadEntry.getSubtitle(), loadEntry.getDescription(), loadEntry.getFilename(), loadEntry.getTexture(), itemSize, loadLayout, i == mEntries.Length - 1); 
				}
			}
			else
			{
				// With no saves, a spacer keeps the scroll area at entry width.
				loadLayout.add(new GuiSpacing(getEntryWidth(), 1.0f));
			}

			var title = mMode == LoadSaveMode.Save ? StringList.get("menu_save") : StringList.get("menu_load");
			scrollContent.add(GuiUtil.createMenuTitle(title));
			scrollContent.add(new GuiSpacing(1.0f, GuiConstants.getMargin()));

			var loadBackground = new GuiGridLayout(1, GuiFlags.Background);
			loadBackground.setOuterMargin(GuiConstants.getMargin());

			loadBackground.add(new GuiScrollLayout(loadLayout, mScrollLayoutSize.y));
			scrollContent.add(loadBackground);

			scrollContent.add(new GuiSpacing(1, GuiConstants.getMargin() * 2));
			scrollContent.add(GuiUtil.createBackButton(onBack));
			mPanel = GuiManager.Instance.createPanel(scrollContent, AlignmentFlags.None, GuiPanelFlags.Modal);
			mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

			// Loads the first rows synchronously; for example, with 8 entries, indexes 0 to 4 load
			// here and 5 to 7 are left to loadThread.
			for(int i = 0; i < PreloadedSaves && i < mEntries.Length; i++)			
			{
				var loadEntry = mEntries[i];
				loadEntry.loadMetadata();
				loadEntry.loadData();
			}

			// The thread's wait for update ends early whenever mPanel is null, so removing the
			// panel does not leave it sleeping.
			var thread = new Thread(loadThread);
			thread.Start();

		}

		/// <summary>
		/// In save mode, drops every filename containing "hardcore"; in load mode, keeps all of
		/// them. A null input returns null, which init turns into an empty entry array.
		/// </summary>
		private string[] filterFiles(string[] files)
		{
			var modeString = mMode == LoadSaveMode.Save ? "hardcore" : null; 

			if(files != null)
			{
				var returnArray = new List<string>();
				foreach(var entry in files)
				{
					if(modeString == null || !entry.Contains(modeString))
					{
						returnArray.Add(entry);
					}
				}

				return returnArray.ToArray();
			}
			
			return null;
		}

		/// <summary>
		/// Builds one row: a wide background button tagged with the filename, overlaid by a row
		/// holding the screenshot, the title, subtitle and description, and either a delete button
		/// or an equally sized spacer.
		/// </summary>
		private void addEntry(LoadEntry loadEntry, string title, string subtitle, string description, string filename, Texture2D texture, Vector2 size, MeldeMex.GuiLayout rowsLayout, bool lastEntry)
		{
			var frameLayout = new GuiFrameLayout();
			frameLayout.setMargin(0);

			var loadLayout = new GuiGridLayout(-1);
			loadLayout.setOuterMargin(0);
			var button = new GuiButton("", GuiElementSize.Medium, onSaveSelected, filename);
			button.setSize(GuiConstants.getAdjustedSize(728), size.y);
			button.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.LoadButton));
			button.setHoverBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.LoadButtonHover));
			button.setActiveBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.LoadButtonActive));
			loadLayout.add(button);
			loadLayout.add(new GuiSpacing(1, 1));
			frameLayout.add(loadLayout);
 
			var entryLayout = new GuiGridLayout(-1);
			entryLayout.setInnerMargin(GuiConstants.getMargin() * 2);
			entryLayout.setOuterMargin(GuiConstants.getAdjustedSize(EntryInnerMargin));
			entryLayout.setSize(size);
			var screenHeight = GuiConstants.getAdjustedSize(ScreenshotHeight);
			// The screenshot area is 16:9, then shrunk by 2 to fit the 1-pixel frame on each side;
			// an adjusted height of 108 gives a width of 192, drawn as 190 by 106.
			var screenWidth = screenHeight * 16.0f / 9.0f;
			var screeenFrameSize = 1;

			screenHeight -= 2.0f;
			screenWidth -= 2.0f;

			var frameImage = new GuiFrameLayout();
			frameImage.setMargin(screeenFrameSize);
			frameImage.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame), BackgroundType.Mosaic);
			var image = new GuiImage(texture, screenWidth, screenHeight);
			image.setScaleMode(ScaleMode.ScaleAndCrop);
			frameImage.add(image);
			entryLayout.add(frameImage);

			// Text width is what remains of the button after the image, the small icon slot, and
			// the row's inner and outer margins counted twice.
			var textWidth = button.getWidth() - image.getWidth() - GuiConstants.getIconSize(GuiElementSize.Small) - entryLayout.getInnerMargin() * 2 - entryLayout.getOuterMargin()* 2;
			var textLayout = new GuiGridLayout(1);  
			textLayout.setOuterMargin(0);
			textLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
			var subtitleLabel = new GuiLabel(subtitle, GuiElementSize.Small, GuiFlags.AutoHeight, textWidth);
			subtitleLabel.setSkinFont(SkinFont.Normal);
			subtitleLabel.setTextColor(GuiSettings.Instance.TextColor);

			var label = new GuiLabel(description, GuiElementSize.Small, GuiFlags.None, float.MaxValue);
			label.setSkinFont(SkinFont.Normal);
			// The description label is capped at 0.65/2 of the row height.
			label.setSize(textWidth, size.y * 0.65f / 2);
			label.setTextColor(GuiSettings.Instance.TextColorDark);

			textLayout.add(GuiUtil.createMenuSubtitle(title));
			textLayout.add(subtitleLabel);
			textLayout.add(label);

			entryLayout.add(textLayout);

			if(loadEntry != null)
			{
				var deleteButton = new GuiButton(GlobalResources.getIcon(Icon.DeleteSave), "", GuiElementSize.Small, onDelete, filename);
				mDeleteButtons.Add(deleteButton);
				entryLayout.add(new GuiModifier(deleteButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
			}
			else
			{
				var width = GuiConstants.getIconSize(GuiElementSize.Small);
				entryLayout.add(new GuiSpacing(width, width));
			}

			frameLayout.add(entryLayout);
			var layout = new GuiModifier(frameLayout);
			rowsLayout.add(layout);

			// Rows for real saves stay disabled until LoadEntry.loadMetadata finds valid metadata;
			// setControls gives the entry the controls it later updates.
			if(loadEntry != null)
			{
				layout.setEnabled(false);
				loadEntry.setControls(layout, button, label, subtitleLabel);	
			}
		}

        /// <summary>
        /// Runs any pending screenshot load, then any requested rebuild. Clearing
        /// mPendingTextureLoad after loadData is what releases loadThread from its wait.
        /// </summary>
        public void update(float timeStep)
        {
			if(mPendingTextureLoad != null)
			{				
				mPendingTextureLoad.loadData(); 
				mPendingTextureLoad = null;
			}

			if(mRecreatePanel)
			{
				// Cleared before init so that one request causes one rebuild.
				mRecreatePanel = false;
				init();
			}
		}

		private float getEntryWidth()
		{
			return mScrollLayoutSize.x * 0.6f;
		}

		/// <summary>
		/// Reads metadata for entries from index PreloadedSaves onward, then sleeps in 1 ms steps
		/// until update has consumed the entry or the panel is gone. It stops when mRunLoadThread
		/// is cleared; exceptions are logged and end the thread.
		/// </summary>
		public void loadThread()
		{
			mRunLoadThread = true;
			try
			{
				for(int i = PreloadedSaves; mRunLoadThread && i < mEntries.Length; i++) 
				{
					var tex = mEntries[i];
					tex.loadMetadata();
					mPendingTextureLoad = tex;
					while(mPendingTextureLoad != null && mPanel != null)
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(1));
					}
				}
				Debug.Log("Load thread ended");
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message + "\n" + e.StackTrace);
			}
		}

		/// <summary>
		/// The row button lies under the delete icon, so a click is first checked against the
		/// delete buttons and routed to onDelete. In save mode, the panel is removed and a name
		/// dialog opens, prefilled with the localized new-save name or the existing file's name. In
		/// load mode, the selection is reported at once.
		/// </summary>
		private void onSaveSelected(object tag)
		{
			mSelectedSave = (string)tag;
			mRunLoadThread = false;

			if(isOverlappingDeleteButton(Event.current.mousePosition))
			{
				onDelete(tag);
				return;
			}

			if(mMode == LoadSaveMode.Save)
			{
				string saveName = null;
				if(mSelectedSave == NewSave)
				{
					saveName = StringList.get("new_save");
					removePanel();
				}
				else
				{
					saveName = Path.GetFileNameWithoutExtension(mSelectedSave);
					removePanel();
				}

				mSaveNameDialog = new GuiSaveNameDialog(saveName, onNameChosen, onCancelSave);
			}
			else
			{
				onConfirmSelected();
			}
		}

		private void removePanel()
		{
			if(mPanel != null)
			{
				GuiManager.Instance.removePanel(mPanel);
				mPanel = null;
			}
		}

		/// <summary>
		/// Closes any open dialogs, removes the panel and calls the back callback, then frees the
		/// entry textures and signals loadThread to stop.
		/// </summary>
		public void close()
		{
			if(mConfirmDialog != null)
			{
				mConfirmDialog.close();
				mConfirmDialog = null;
			}
			if(mSaveNameDialog != null)
			{
				mSaveNameDialog.close();
				mSaveNameDialog = null;
			}

			removePanel();

			mOnBackCallback();

			destroyEntries();

			mEntries = null;
			mRunLoadThread = false;
		}

		private void destroyEntries()
		{
			if(mEntries != null)
			{
				for(int i = 0; i < mEntries.Length; i++)
				{
					mEntries[i].destroy();
				}
			}
		}

		private bool isOverlappingDeleteButton(Vector2 position)
		{
			for(int i = 0; i < mDeleteButtons.Count; i++)
			{
				if(mDeleteButtons[i].contains(position))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Appends ".sav" to the chosen name. If an entry with that name exists, it asks for
		/// confirmation first; otherwise it reports the selection directly.
		/// </summary>
		private void onNameChosen(object parameter)
		{
			var name = (string)parameter;
			mSelectedSave = name + ".sav";
			mSaveNameDialog = null;

			if(entryExists(name))
			{
				mConfirmDialog = new GuiConfirmDialog(StringList.get("confirm_save", Path.GetFileNameWithoutExtension(mSelectedSave)), onConfirmSelected, onCancelSave);
			}
			else
			{
				onConfirmSelected();
			}
		}

		private void onConfirmSelected()
		{
			mOnSelectedCallback(mSelectedSave);
			removePanel();
		}

		/// <summary>
		/// Also serves as the cancel handler of the overwrite confirmation. It removes the panel if
		/// one is still present and asks update to rebuild the list.
		/// </summary>
		private void onCancelSave()
		{
			mConfirmDialog = null;
			mSaveNameDialog = null;

			if(mPanel != null)
			{
				GuiManager.Instance.removePanel(mPanel);
			}

			mRecreatePanel = true;
		}

		/// <summary>
		/// The list is removed while the delete confirmation is open; both answers set
		/// mRecreatePanel, so the rebuilt list reflects any deletion.
		/// </summary>
		private void onDelete(object tag)
		{
			mSelectedSave = (string)tag;
			GuiManager.Instance.removePanel(mPanel);
			mPanel = null;
			mConfirmDialog = new GuiConfirmDialog(StringList.get("confirm_delete", Path.GetFileNameWithoutExtension(mSelectedSave)), onConfirmDelete, onCancelDelete);
		}

		private void onConfirmDelete()
		{
			SavegameManager.Instance.deleteSave(mSelectedSave);
			mRecreatePanel = true;
		}

		private void onCancelDelete()
		{
			mRecreatePanel = true;
		}

		private void onBack()
		{
			close();
		}

		/// <summary>
		/// Compares against getName, the filename without its extension cut to 20 characters.
		/// </summary>
		private bool entryExists(string name)
		{
			for(int i = 0; i < mEntries.Length; i++)
			{
				if(mEntries[i].getName() == name)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Holds one save file's texture, its metadata and the row controls it updates. setControls
		/// must run before loadMetadata or loadData, because both write to those controls.
		/// </summary>
		private class LoadEntry
		{
			private GuiModifier mModifier;
			private GuiButton mButton;
			private GuiLabel mSubtitleLabel;
			private GuiLabel mLabel;
			private string mSavesFolder;
			private string mFilename;
			private string mName;
			private Texture2D mTexture;
			private SavegameMetadata mMetadata;
			private DateTime mDate;


			public LoadEntry(string filename)
			{
				mSavesFolder = Util.getFilesFolder() + "/Saves";

				mFilename = filename;
				mName = Path.GetFileNameWithoutExtension(filename);
				// Truncate savegame names to avoid breaking the gui width
				if(mName.Length>20)
				{
					mName = mName.Substring(0, 20);
				}
				mMetadata = null;
				// Modification time of the save file, shown in the description.
				mDate = System.IO.File.GetLastWriteTime(mSavesFolder + "/" + filename);
				// Create a black texture to be used until the real data is loaded
				mTexture = new Texture2D(16, 9, TextureFormat.RGB24, false, true); 
				// Fills every pixel with black, so rows show a plain placeholder until loadData
				// replaces it.
				var colorArray = new Color[mTexture.width * mTexture.height];

				for(int y = 0; y < colorArray.Length; y++)
				{
					colorArray[y] = Color.black;
				}

				mTexture.SetPixels(colorArray);
				mTexture.Apply();
			}	

			public void destroy()
			{
				GameObject.Destroy(mTexture);
			}

			public string getFilename()
			{
				return mFilename;
			}

			public string getName()
			{
				return mName;
			}

			public SerializableData getScreenshot()
			{
				if(mMetadata != null)
				{
					return mMetadata.Screenshot;
				}

				return null;
			}

			/// <summary>
			/// Valid metadata enables the row; otherwise the row stays disabled and gets a tooltip.
			/// </summary>
			public void loadMetadata()
			{
				mMetadata = new SavegameMetadata();
				mMetadata.load(mSavesFolder + "/" + mFilename);

				if(mMetadata.isValid())				
				{
					mModifier.setEnabled(true);
				}
				else
				{
					mButton.setTooltip("Old savegame");  
				}
			}

			/// <summary>
			/// Replaces the placeholder pixels with the screenshot bytes, then refreshes both
			/// labels now that metadata is present; it needs loadMetadata to have run first.
			/// </summary>
			public void loadData()
			{
				mTexture.LoadImage(mMetadata.Screenshot.getData());
				mTexture.Apply();
				mSubtitleLabel.setText(getSubtitle());
				mLabel.setText(getDescription());
			}    

			public string getTitle()
			{
				return mName;  
			}

			public string getSubtitle()
			{
				if(mMetadata != null)
				{
					return StringList.get("scenario_" + mMetadata.ScenarioId);					
				}

				return "";
			}

			/// <summary>
			/// Playtime is whole seconds split into hours and minutes: a GameTime of 3725 gives
			/// 3725/3600 = 1 hour and (3725 % 3600)/60 = 2 minutes, shown as "1:02". Without
			/// metadata, only the date with seconds is shown.
			/// </summary>
			public string getDescription()
			{
				if(mMetadata != null)
				{
					// The era enum name is converted to lower case and looked up under an "era_"
					// key.
					var era = StringList.get("era_" + Util.camelCaseToLowerCase(mMetadata.Era.ToString()));
					var gtTotalSec = (int)mMetadata.GameTime;
					var gtHours = gtTotalSec / (3600);
					var gtMin = (gtTotalSec % (3600)) / 60;
					return mDate.ToString("d MMM HH:mm") + " - " + StringList.get("playtime") + " " + gtHours + ":" + gtMin.ToString("D2") + "\n" + StringList.get("population_menu", mMetadata.Population.ToString()) + " - " + era;
				}

				return mDate.ToString("d MMM HH:mm:ss");
			}

			public Texture2D getTexture()
			{
				return mTexture;
			}

			public void setControls(GuiModifier modifier, GuiButton button, GuiLabel label, GuiLabel subtitleLabel)
			{
				mButton = button;				
				mModifier = modifier;
				mSubtitleLabel = subtitleLabel;
				mLabel = label;
			}

		}

    }
}
