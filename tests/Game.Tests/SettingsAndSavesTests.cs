/*
 * Checks that the settings file keeps what is set, and how quick saves pick a slot name. Values
 * are set on one Settings instance and read back through a second, freshly loaded one, so every
 * value checked comes from disk. The binding test instead writes a hand-made settings file and
 * then loads it. xUnit builds a new instance of this class for each test and disposes it
 * afterwards, so the constructor and Dispose run around every test.
 */
using System;
using System.IO;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The rules under the title's jobs: what the settings file keeps, and the quick saves' slots.
	public class SettingsAndSavesTests : IDisposable
	{
		public SettingsAndSavesTests()
		{
			// The platform, with its file helper, comes with the game manager.
			_ = Singleton<GameManager>.Instance;
		}

		// The tests' home is shared: a game started in this process later reads no settings of theirs.
		public void Dispose()
		{
			string settings = Path.Combine(Util.getFilesFolder(), "Settings", "settings.sav");
			// Deleting the file after each test keeps one test's settings, such as K bound to
			// camera forward, from reaching the next test.
			if (File.Exists(settings))
				File.Delete(settings);
		}

		private static Settings loadSettings()
		{
			Settings settings = new Settings();
			settings.load();
			// Each load is checked for readiness, so a test fails here instead of comparing values
			// against an unloaded instance.
			Assert.True(settings.isReady());
			return settings;
		}

		[Fact]
		public void SettingsRoundTripThroughTheSettingsFile()
		{
			Settings settings = loadSettings();
			settings.setQualityLevel(3);
			settings.setVSync(false);
			settings.setFpsLimit(60);
			settings.setMusicVolume(0.25f);
			settings.setSfxVolume(0.5f);
			settings.setResolution(new Vector2i(1280, 720));
			settings.setLanguage("es");
			settings.setBindingKeyCode(GameAction.CameraMoveForward, KeyCode.K);
			settings.setBindingAltKeyCode(GameAction.PrimalVision, KeyCode.P);
			settings.save();

			Settings read = loadSettings();
			Assert.Equal(3, read.getQualityLevel());
			Assert.False(read.getVSync());
			Assert.Equal(60, read.getFpsLimit());
			Assert.Equal(0.25f, read.getMusicVolume());
			Assert.Equal(0.5f, read.getSfxVolume());
			Assert.Equal(new Vector2i(1280, 720), read.getResolution());
			Assert.Equal("es", read.getLanguage());
			Assert.Equal(KeyCode.K, read.getBinding(GameAction.CameraMoveForward).getKeyCode());
			Assert.Equal(KeyCode.P, read.getBinding(GameAction.PrimalVision).getAltKeyCode());
			// CameraMoveBack was never set, so it keeps S, its default, which shows that rebinding
			// one action leaves the others alone.
			Assert.Equal(KeyCode.S, read.getBinding(GameAction.CameraMoveBack).getKeyCode());
		}

		[Fact]
		public void BindingsSavedForAnotherSetOfActionsGiveWayToTheDefaults()
		{
			// Only two bindings are written, so the whole list is dropped and CameraMoveForward is
			// back at W instead of K, while the language in the same file is still read.
			File.WriteAllText(Path.Combine(Util.getFilesFolder(), "Settings", "settings.sav"),
				"<save_state><bindings values=\"K,None L,None\"/><language value=\"es\"/></save_state>");

			Settings read = loadSettings();
			Assert.Equal("es", read.getLanguage());
			Assert.Equal(KeyCode.W, read.getBinding(GameAction.CameraMoveForward).getKeyCode());
			Assert.Equal(KeyCode.S, read.getBinding(GameAction.CameraMoveBack).getKeyCode());
		}

		[Fact]
		public void FastSavesTakeTheFirstFreeSlotThenTheOldest()
		{
			Assert.Equal("quick1.sav", SavegameManager.getRecurringSaveName(null, SaveType.Quick, 3));
			// save2.sav has no quick name and is passed over, and quick1 is taken, so quick2 is
			// the first free slot.
			Assert.Equal("quick2.sav", SavegameManager.getRecurringSaveName(new[] { "save2.sav", "quick1.sav" }, SaveType.Quick, 3));
			// Newest first: quick3 is the oldest.
			Assert.Equal("quick3.sav", SavegameManager.getRecurringSaveName(new[] { "quick1.sav", "quick2.sav", "quick3.sav" }, SaveType.Quick, 3));
		}
	}
}
