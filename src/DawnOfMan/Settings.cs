/*
 * Keeps the player's video, sound, language and key binding settings in one private state object
 * stored as settings.sav in the Settings folder. load installs defaults and asks the file helper
 * for the file; onLoaded overlays the stored values, applies the volumes and only then marks the
 * settings ready, and each accessor that calls checkReady throws before that. Vsync, frame rate,
 * antialiasing and volume setters apply at once, while quality level and resolution take effect
 * through applyVideoSettings.
 */
using System;
using MeldeMex;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan
{
	public class Settings : Singleton<Settings>
	{
		/// \name Constant
		//@{
		public static readonly string[] DefaultLanguages = new string[] {"en", "es"};
		//@}
		
		/// \name Private structures
		//@{
		[Serializable]
		class SaveState
		{
			public int QualityLevel;
			public bool VSync;
			public int FpsLimit;
			public bool AntiAliasing;
			public Vector2i Resolution;
			public Binding[] Bindings;
			public float MusicVolume;
			public float SfxVolume;
			public string Language;

			public SaveState()
			{
				// Defaults: quality level 2 on systems isHighEndSystem accepts, 1 otherwise, and
				// the resolution of the current screen.
				QualityLevel = Settings.isHighEndSystem() ? 2 : 1;
				VSync = true;
				AntiAliasing = false;
				Resolution = new Vector2i(Screen.currentResolution.width, Screen.currentResolution.height);
				MusicVolume = 1;
				SfxVolume = 1;
				Language = Settings.getDefaultLanguage();
				setBindings();
			}
		
			private void setBinding(GameAction action, KeyCode key, KeyCode altKey = KeyCode.None)
			{
				// Bindings is indexed by the GameAction value, so each action owns one entry.
				this.Bindings[(int)action] = new Binding(key, altKey);
			}

			public void setBindings()
			{
				// A new array replaces the old one, so resetBindings and onLoaded's length check
				// discard every custom binding.
				this.Bindings = new Binding[(int)GameAction.Count];
				setBinding(GameAction.CameraMoveForward, KeyCode.W, KeyCode.UpArrow);
				setBinding(GameAction.CameraMoveBack, KeyCode.S, KeyCode.DownArrow);
				setBinding(GameAction.CameraMoveLeft, KeyCode.A, KeyCode.LeftArrow);
				setBinding(GameAction.CameraMoveRight, KeyCode.D, KeyCode.RightArrow);
				setBinding(GameAction.CameraRotateLeft, KeyCode.Q);
				setBinding(GameAction.CameraRotateRight, KeyCode.E);
				setBinding(GameAction.CameraZoomIn, KeyCode.R);
				setBinding(GameAction.CameraZoomOut, KeyCode.F);
				setBinding(GameAction.CameraCenterTown, KeyCode.Return);
				setBinding(GameAction.PlacementModifierMinus, KeyCode.Z);
				setBinding(GameAction.PlacementModifierPlus, KeyCode.C);
				setBinding(GameAction.PrimalVision, KeyCode.Tab);
				setBinding(GameAction.OpenPanelHelp, KeyCode.F1);
				setBinding(GameAction.OpenPanelStats, KeyCode.F2);
				setBinding(GameAction.OpenPanelResources, KeyCode.F3);
				setBinding(GameAction.OpenPanelLimits, KeyCode.F4);
				setBinding(GameAction.OpenPanelCharts, KeyCode.F5);
				setBinding(GameAction.OpenPanelDefense, KeyCode.F6);
				setBinding(GameAction.OpenPanelTechs, KeyCode.F7);
				setBinding(GameAction.OpenPanelKnowledgeProgress, KeyCode.F8);
				setBinding(GameAction.OpenPanelMilestones, KeyCode.Alpha5);
				setBinding(GameAction.OpenPanelActivity, KeyCode.Alpha6);
				setBinding(GameAction.OpenPanelTasks, KeyCode.Alpha7);
				setBinding(GameAction.Pause, KeyCode.Space);
				setBinding(GameAction.Timescale1, KeyCode.Alpha1);
				setBinding(GameAction.Timescale2, KeyCode.Alpha2);
				setBinding(GameAction.Timescale4, KeyCode.Alpha3);
				setBinding(GameAction.Timescale8, KeyCode.Alpha4);
				setBinding(GameAction.HunterSelection, KeyCode.H);
				setBinding(GameAction.FighterSelection, KeyCode.I);
				setBinding(GameAction.PreviousWorkArea, KeyCode.LeftBracket, KeyCode.KeypadMinus);
				setBinding(GameAction.NextWorkArea, KeyCode.RightBracket, KeyCode.KeypadPlus);
				setBinding(GameAction.Remove, KeyCode.Delete, KeyCode.Backspace);
			}
		}
		//@}

		/// \name Members
		//@{
		const string Filename = "settings.sav";
		SaveState mState;
		bool mReady = false;
		//@}

		/// \name Video settings
		//@{
		public int  getQualityLevel()
		{
			checkReady();
			return mState.QualityLevel;
		}

		public bool getVSync()
		{
			checkReady();
			return mState.VSync;
		}

		public int getFpsLimit()
		{
			checkReady();
			return mState.FpsLimit;
		}
		
		public bool getAntiAliasing()
		{
			checkReady();
			return mState.AntiAliasing;
		}


		public void setQualityLevel(int qualityLevel)
		{
			checkReady();
			mState.QualityLevel = qualityLevel;
		}
		
		public void setVSync(bool vSync)
		{
			checkReady();
			// vSyncCount 1 waits for every vertical blank, 0 disables vsync.
			QualitySettings.vSyncCount = vSync ? 1 : 0;
			mState.VSync = vSync;
		}
		
		public void setFpsLimit(int fpsLimit)
		{
			checkReady();
			Application.targetFrameRate = fpsLimit;
			mState.FpsLimit = fpsLimit;
		}
		
		public void setAntiAliasing(bool antiAliasing)
		{
			checkReady();
			// Needs a main camera with an Antialiasing component in its children, otherwise this
			// throws; applyVideoSettings checks for a main camera first.
			Camera.main.GetComponentInChildren<Antialiasing>().enabled = antiAliasing;
			mState.AntiAliasing = antiAliasing;
		}


		/**
		 * @name Sound
		 */
		// @{
		public void setMusicVolume(float volume)
		{
			checkReady();
			mState.MusicVolume = volume;
			// The new volume reaches the player at once; it is written to disk only on save.
			MusicPlayer.Instance.setVolume(mState.MusicVolume);
		}
		
		public void setSfxVolume(float volume)
		{
			checkReady();
			mState.SfxVolume = volume;
			SfxPlayer.Instance.setVolume(mState.SfxVolume);
		}
		//@}
		
		public Vector2i getResolution()
		{
			checkReady();
			return mState.Resolution;
		}
		
		public void setResolution(Vector2i resolution)
		{
			checkReady();
			mState.Resolution = resolution;
		}
		
		public void setLanguage(string code)
		{
			checkReady();
			// Stores the code without loading strings; loadLanguage does the opposite, so a switch
			// needs both calls.
			mState.Language = code;
		}

		public void loadLanguage(string code)
		{
			checkReady();
			StringList.loadLanguage(code);
		}

		public string getCameraMoveString()
		{
			// Primary keys in forward, left, back, right order, so the defaults give "WASD".
			return getBinding(GameAction.CameraMoveForward).getKeyCode().ToString() +
				getBinding(GameAction.CameraMoveLeft).getKeyCode().ToString() +
				getBinding(GameAction.CameraMoveBack).getKeyCode().ToString() +
				getBinding(GameAction.CameraMoveRight).getKeyCode().ToString();
		}

		public string getCameraRotateString()
		{
			return getBinding(GameAction.CameraRotateLeft).getKeyCode().ToString() +
					getBinding(GameAction.CameraRotateRight).getKeyCode().ToString();
		}

		public string getBindingString(GameAction gameAction)
		{
			return getBinding(gameAction).getDescription();
		}

		public void save()
		{
			checkReady();
			Serializer serializer = new Serializer();
			serializer.serialize(mState);
			serializer.close();
			// No completion callback is passed, so the outcome of the write is not reported.
			GameApi.Instance.getFileHelper().save("Settings", Filename, serializer.getData(), null);
		}

		public void load()
		{
			mReady = false;
			// Defaults go in first, so a load that does not return Ok leaves them in place once
			// onLoaded runs.
			mState = new SaveState();
			GameApi.Instance.getFileHelper().load("Settings", Filename, onLoaded);
		}

		void onLoaded(FileOpResult result, byte[] data)
		{
			if(result == FileOpResult.Ok)
			{
				Deserializer.deserializeData(data, Filename, mState);
				// A binding array whose length differs from the current action count is replaced
				// by defaults, keeping indexing by GameAction in range.
				if(mState.Bindings.Length != (int)GameAction.Count)
					mState.setBindings();
			}
			// Volumes are pushed to the players whether or not the load succeeded, before the
			// ready flag is set.
			SfxPlayer.Instance.setVolume(mState.SfxVolume);
			MusicPlayer.Instance.setVolume(mState.MusicVolume);
			mReady = true;
		}

		public bool isReady()
		{
			return mReady;
		}
		//@}
		public void applyVideoSettings()
		{
			checkReady();
			// vSyncCount is set after the level, because switching a Unity quality level applies
			// that level's own vsync setting.
			QualitySettings.SetQualityLevel(mState.QualityLevel);
			QualitySettings.vSyncCount = mState.VSync ? 1 : 0;
			Application.targetFrameRate = mState.FpsLimit;
			if(Camera.main != null)
				Camera.main.GetComponentInChildren<Antialiasing>().enabled = mState.AntiAliasing;
			// A zero resolution means none chosen; sizes below 640x480 are ignored, and the screen
			// switches to fullscreen at the stored size only when it differs, e.g. a stored
			// 1920x1080 on a 1280x720 screen.
			if(mState.Resolution != Vector2i.Zero)
			{
				if(mState.Resolution.x >= 640 && mState.Resolution.y >= 480)
				{
					if(mState.Resolution.x != Screen.width || mState.Resolution.y != Screen.height)
						Screen.SetResolution(mState.Resolution.x, mState.Resolution.y, true);
				}
			}
		}
		//@}
			
		/// \name Bindings
		//@{

		public Binding getBinding(GameAction action)
		{
			checkReady();
			int index = (int)action;
			// An action past the array's end gets a binding with no keys instead of an index
			// error.
			if(index >= mState.Bindings.Length)
				return new Binding(KeyCode.None, KeyCode.None);
			return mState.Bindings[index];
		}

		public void setBindingKeyCode(GameAction action, KeyCode keyCode)
		{
			checkReady();
			int index = (int)action;
			// Clearing runs before the assignment: its sweep sets any matching key on every action
			// to None, which would otherwise also wipe the new binding.
			clearBinding(keyCode);
			mState.Bindings[index].setKeyCode(keyCode);
        }

		public void setBindingAltKeyCode(GameAction action, KeyCode keyCode)
		{
			checkReady();
			int index = (int)action;
			clearBinding(keyCode);
			mState.Bindings[index].setAltKeyCode(keyCode);
		}

		void clearBinding(KeyCode keyCode)
		{
			checkReady();
			for(int i = 0; i < (int) GameAction.Count; i++)
			{
				Binding binding = mState.Bindings[i];
				if(binding.getKeyCode() == keyCode)
					binding.setKeyCode(KeyCode.None);
				if(binding.getAltKeyCode() == keyCode)
					binding.setAltKeyCode(KeyCode.None);

			}
		}
		//@}

		public float getMusicVolume()
		{
			checkReady();
			return mState.MusicVolume;
		}
		
		public float getSfxVolume()
		{
			checkReady();
			return mState.SfxVolume;
		}
		
		public string getLanguage()
		{
			checkReady();
			return mState.Language;
		}
		
		public static string getDefaultLanguage()
		{
			SystemLanguage systemLanguage = Application.systemLanguage;
			// Spanish maps to "es" and every other system language falls back to "en", the two
			// codes in DefaultLanguages.
			if(systemLanguage == SystemLanguage.Spanish)
				return "es";
			return "en";
		}

		private void checkReady()
		{
			// Throws for any access made before onLoaded has run, when the state holds only
			// defaults or nothing.
			if (!mReady)
				throw new Exception("Accessing Settings before it is ready");
		}

		public void resetBindings()
		{
			checkReady();
			mState.setBindings();
		}

		public static bool isHighEndSystem()
		{
			// Unity reports memory in megabytes: more than about 8 GB of RAM and 1 GB of video
			// memory, shader model 5.0 or higher, and an NVIDIA or AMD vendor string.
			return SystemInfo.systemMemorySize > 8000 &&
					SystemInfo.graphicsMemorySize > 1000 &&
					SystemInfo.graphicsShaderLevel >= 50 &&
					(SystemInfo.graphicsDeviceVendor.Contains("NVIDIA") || SystemInfo.graphicsDeviceVendor.Contains("AMD"));
		}
	}
}
