/*
 * Turns save requests into compressed save files written through the platform file helper, and
 * keeps the list of .sav files in the Saves folder. A request builds a Savegame from the state
 * handed over by initGame and starts a short delay; update counts it down, then onPostRender
 * captures a screenshot, serializes, compresses and writes the file. Every write or delete ends in
 * onWrite, which lists the folder again and shows a toast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Saves game states and provides access to the list of saved games.
	/// </summary>
	public class SavegameManager : Singleton<SavegameManager>
	{
		GameStateGame.SaveState mSaveState;
		Savegame mSavegame;
		string mSavePath = null;
		/// <summary>
		/// Seconds left before a pending save is written; saveGame sets it to SaveDelay and only
		/// update lowers it.
		/// </summary>
		float mSaveTimer;
		float mAutosaveTimer = 0;
		
		string[] mFiles;
		
		bool mIsReady = false;
		PerformanceTimer mTimer = new PerformanceTimer();

		/// <summary>
		/// Autosave interval: 60*15 = 900 seconds of accumulated tick time.
		/// </summary>
		const float AutosaveTime = 60*15;
		const float SaveDelay = 0.06f;
		const int QuickSaveSlots = 3;

		public bool isReady()
		{
			return mIsReady;
		}
		
		public void init()
		{
			// Until onFilesListed runs, mFiles is null, which the naming helpers treat as no
			// existing files.
			mIsReady = false;
			mSaveState = null;
			mFiles = null;
			GameApi.Instance.getFileHelper().listFiles("Saves", onFilesListed);
		}


		public void initGame(GameStateGame.SaveState saveState)
		{
			mSaveState = saveState;
		}

		public void endGame()
		{
			mSaveState = null;
		}

		void onFilesListed(string[] files)
		{
			mFiles = filterFiles(files);
			mIsReady = true;
		}

		public void onPostRender()
		{
			if (mSavegame != null && mSaveTimer <= 0) // Save wait one frame, so the toast is rendered before it blocks, for native apps to show a notification
			{
				bool isHdr = TransientSingleton<GameCamera>.CurrentInstance.isHdr();
				var data = Util.captureScreenshot(120, isHdr);

				mSavegame.Screenshot = new SerializableData(data);

				mTimer.start();
				Serializer serializer = new Serializer();
				serializer.serialize(mSavegame);
				serializer.close();
				mTimer.log("Serializing");

				mTimer.start();
				GameApi.Instance.getFileHelper().save("Saves", mSavePath, Util.compressData(serializer.getData()), onWrite);
				mTimer.log("Saving");

				// Clearing the pending save makes this run once per request; a request made while
				// one is still pending replaces it before it is written.
				mSavegame = null;
			}
		}

		void onWrite(FileOpResult result, string errorMessage)
		{
			// Listing again after each write or delete keeps mFiles, and so the next slot names,
			// current.
			GameApi.Instance.getFileHelper().listFiles("Saves", onFilesListed);

			if (result == FileOpResult.Ok)
				Singleton<GuiManager>.Instance.showToast(StringList.get("game_saved") + ": " + Path.GetFileNameWithoutExtension(mSavePath), 5, 0);
			else
				Singleton<GuiManager>.Instance.showToast("Could not save game: " + errorMessage, 5, 0);
		}

		public string getSaveName(SaveType saveType)
		{
			if (saveType == SaveType.Save)
			{
				return getEndlessSaveName(mFiles, saveType);
			}

			return getRecurringSaveName(mFiles, saveType, QuickSaveSlots);
		}

		/// <summary>
		/// Returns the first slot name missing from files; when all exist, the slot whose name sits
		/// at the highest index in files. For files {quick2.sav, quick1.sav, quick3.sav} the slots
		/// map to indexes 1, 0 and 2, so quick3.sav is reused. A null list gives the slot 0 name.
		/// </summary>
		public static string getRecurringSaveName(string[] files, SaveType saveType, int slots)
		{
			string name = null;
			int mostRecentIndex = -1;
			for (int i = 0; i < slots; i++)
			{
				string slotName = getSlotSaveName(saveType, i);
				int index = -1;
			    if (files != null)
			    {
			        index = Array.IndexOf(files, slotName);
			    }

			    if (index == -1)
					return slotName;
				if (index > mostRecentIndex)
				{
					mostRecentIndex = index;
					name = slotName;
				}
			}

			return name;
		}

		/// <summary>
		/// Names start at save2.sav (slot 1) and climb until one is absent: files {save2.sav,
		/// save3.sav} yield save4.sav.
		/// </summary>
		public static string getEndlessSaveName(string[] files, SaveType saveType)
		{
			int slot = 1;
			string name = getSlotSaveName(saveType, slot);
			while (files != null && Array.IndexOf(files, name) != -1)
			{
				name = getSlotSaveName(saveType, slot);
				slot++;
			}

			return name;
		}

		public static string getSlotSaveName(SaveType saveType, int slot)
		{
			// Slot numbers are written one-based, so Auto slot 0 becomes auto1.sav.
			return saveType.ToString().ToLower() + (slot + 1) + ".sav";
		}

		public void tick(float timeStep)
		{
			TimeManager timeManager = TransientSingleton<TimeManager>.CurrentInstance;

			if(!timeManager.isRealPaused())
			{
				// Time counts only while isRealPaused is false; the reset on trigger puts the next
				// autosave another 900 seconds away.
				mAutosaveTimer += timeStep;
				if(mAutosaveTimer > AutosaveTime)
				{
					mAutosaveTimer = 0;
					requestAutoSave();
				}
			}
		}

		public void update(float timeStep)
		{
			// saveTimer is decremented here to avoid freeze on save calls
			if (mSavegame != null && mSaveTimer > 0)
			{
				mSaveTimer -= timeStep;
			}
		}

		public void requestQuickSave()
		{
			requestFastSave(SaveType.Quick);
		}

		public void requestAutoSave()
		{
			requestFastSave(SaveType.Auto);
		}

		void requestFastSave(SaveType saveType)
		{
			GameModeManager gameModeManager = TransientSingleton<GameModeManager>.CurrentInstance;
			GameMode gameMode = gameModeManager.getCurrentGameMode();
			// Single-save game modes always write to the mode's own save type and name instead of
			// rotating slots.
			if (gameMode.isSingleSave())
			{
				requestSave(gameMode.getSaveType(), gameModeManager.getSingleSaveName());
			}
			else
			{
				requestSave(saveType, getSaveName(saveType));
			}
		}

		public void requestSave(SaveType saveType, string name)
		{
			// mSaveState comes from initGame; after endGame it is null and this call throws.
			saveGame(mSaveState, saveType, name, TransientSingleton<Scenario>.CurrentInstance.getId(), mSaveState.SettlementManager.getSettlementName(),
				 mSaveState.EntityManager.getAliveResidentCount(), mSaveState.KnowledgeManager.getEra(), mSaveState.EventManager.getRealTimeElapsed());
		}

		// path is the savegame name including extension
		public void deleteSave(string name)
		{
			GameApi.Instance.getFileHelper().delete("Saves", name, onWrite);
		}

	    void saveGame(object state, SaveType saveType, string path, string scenarioId, string settlementName, int population, Era era, double gameTime)
		{
			Singleton<GuiManager>.Instance.showToast(StringList.get("saving"), 5.0f);
			mSaveTimer = SaveDelay;

			mSavegame = new Savegame(state, scenarioId, settlementName, population, era, gameTime);
			mSavePath = path;
		}



		string[] filterFiles(string[] files)
		{
			List<string> filtered = new List<string>();
            if (files != null)
            {
                foreach (string filename in files)
                {
                    if (filename.EndsWith(".sav"))
                    {
                        filtered.Add(filename);
                    }
                }
                return filtered.ToArray();
            }
            return null;
		}

		public string[] getFiles()
		{
			return mFiles;
		}

		public string getLatestSave()
		{
			if (mFiles != null && mFiles.Length > 0)
			{
				return mFiles[0];
			}

			return null;
		}
	}
}
