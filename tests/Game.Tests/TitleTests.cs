/*
 * Starts the game as a separate program through HostProcess in each test, drives it with a script
 * of commands such as wait, click, type, key and show, and checks the screens that show prints.
 * Each host has its own files folder. Saves, settings and profiles written there before a run are
 * what the program finds, and files it writes during a run can be read afterwards. Some tests run
 * the same host twice to check what a second start reads back. writeSave builds save files for the
 * load panel.
 */
using System;
using System.IO;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The jobs of the title screen, played through the program as a player starts it.
	public class TitleTests
	{
		// As SavegameManager writes a save: the header, the state and a screenshot, compressed.
		internal static void writeSave(string savesFolder, string name, string settlementName, DateTime time)
		{
			Savegame savegame = new Savegame(new GameStateGame.SaveState(), "valley", settlementName, 7, Era.Neolithic, 600.0);
			savegame.Screenshot = new SerializableData(new Texture2D(213, 120, TextureFormat.RGB24, false).EncodeToJPG(90));
			Serializer serializer = new Serializer();
			serializer.serialize(savegame);
			serializer.close();
			Directory.CreateDirectory(savesFolder);
			string path = Path.Combine(savesFolder, name + ".sav");
			File.WriteAllBytes(path, Util.compressData(serializer.getData()));
			// The load panel orders saves by this time, not by the order they are written. save2
			// is set two hours back and quick1 one hour back, so quick1 is listed first.
			File.SetLastWriteTime(path, time);
		}

		[Fact]
		public void TheStartReachesTheTitleMenu()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "show");

				// The version is drawn as a label and every other item as a button. A failure
				// prints the missing item and the whole screen.
				foreach (string item in new[] { "New game", "Tutorial", "Settings", "Quit", "Credits", "Achievements", "0.5.2" })
					Assert.True(HostProcess.shows(output, item == "0.5.2" ? "label" : "button", item), item + "\n" + output);
				// With no saves there is nothing to continue or load.
				Assert.True(HostProcess.shows(output, "button", "Continue", false));
				Assert.True(HostProcess.shows(output, "button", "Load game", false));
			}
		}

		[Fact]
		public void NewGameLeadsThroughTheScenarioScreensToTheGame()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "click New game", "click No", "show", "click The Valley", "show",
					// A name longer than the 20 characters allowed is cut short.
					"click 1200 490", "type abcdefghijklmnopqrstuvwxyz", "show", "click Start", "wait 2", "show",
					// The game is let load before the program ends.
					"until Press any key to continue");
				Assert.Contains("\"Free play\"", output);
				Assert.True(HostProcess.shows(output, "label", "The Valley"));
				// The details: the two locations, a generated settlement name and the game modes.
				Assert.True(HostProcess.shows(output, "button", "River Bend") && HostProcess.shows(output, "button", "Lake Country"));
				// The generated name is matched only by its shape: a capital letter followed by
				// lower-case letters.
				Assert.Matches("textfield \\[[^]]*\\] \"[A-Z][a-z]+\"", output);
				Assert.True(HostProcess.shows(output, "label", "Normal"));
				// The lookahead requires exactly 20 letters before the closing quote, with the
				// typed letters following the generated name. For example, a five-letter name such
				// as Brook keeps abcdefghijklmno, the first 15 letters typed.
				Assert.Matches("textfield \\[[^]]*\\] \"(?=[A-Za-z]{20}\")[A-Z][a-z]+abcdef[a-z]*\"\n", output);
				// Start: the game's loading screen.
				Assert.True(HostProcess.shows(output, "image", "loading_screen_default"), output);
			}
		}

		[Fact]
		public void TheLoadPanelListsTheSavesNewestFirstAndDeletesOne()
		{
			using (HostProcess host = new HostProcess())
			{
				string saves = Path.Combine(host.FilesFolder, "Saves");
				writeSave(saves, "save2", "Older", DateTime.Now.AddHours(-2));
				writeSave(saves, "quick1", "Newer", DateTime.Now.AddHours(-1));

				string output = host.run("wait 3", "click Load game", "wait 2", "show", "click icon_delete_save", "show", "click Yes", "wait 2", "show");

				// IndexOf finds the first listing, which the first show printed before anything
				// was deleted.
				int newer = output.IndexOf("\"quick1\""), older = output.IndexOf("\"save2\"");
				Assert.True(newer >= 0 && older > newer, output);
				Assert.Contains("\"Delete save2?\"", output);
				Assert.False(File.Exists(Path.Combine(saves, "save2.sav")));
				Assert.True(File.Exists(Path.Combine(saves, "quick1.sav")));
				// The list is drawn again without the deleted save.
				string last = output.Substring(output.LastIndexOf("Load game"));
				// Only the text after the last Load game heading is searched here, so the listing
				// printed before the deletion does not count.
				Assert.DoesNotContain("\"save2\"", last);
				Assert.Contains("\"quick1\"", last);
			}
		}

		[Fact]
		public void SettingsAreSavedAppliedAndReadAtTheNextStart()
		{
			using (HostProcess host = new HostProcess())
			{
				// The language's selector is the last one drawn.
				string output = host.run("wait 3", "click Settings", "click selector_right", "click Back", "show");
				// Starting from English, one step right on the language selector gives Spanish,
				// and the settings file read below confirms it as es.
				Assert.True(HostProcess.shows(output, "button", "Nueva partida"), output);

				string settings = File.ReadAllText(Path.Combine(host.FilesFolder, "Settings", "settings.sav"));
				Assert.Contains("<language value=\"es\"/>", settings);

				// The second run reads the file at start. The menu is already in Spanish before
				// anything is clicked, and Opciones opens the settings showing Español.
				output = host.run("wait 3", "show", "click Opciones", "show");
				Assert.True(HostProcess.shows(output, "button", "Nueva partida"));
				Assert.True(HostProcess.shows(output, "label", "Español"));
			}
		}

		[Fact]
		public void AReboundControlIsSavedAndReadAtTheNextStart()
		{
			using (HostProcess host = new HostProcess())
			{
				// Escape is no key for an action: the binding stays. K then takes W's place.
				host.run("wait 3", "click Settings", "click Controls", "click W", "key Escape", "click W", "key K");

				// A fresh start reads the binding back: the Move camera forward row shows K as its
				// key and still has Up arrow as its alternate.
				string output = host.run("wait 3", "click Settings", "click Controls", "show");
				Assert.Matches("label \\[[^]]*\\] \"Move camera forward\"\nbutton \\[[^]]*\\] \"K\"\nbutton \\[[^]]*\\] \"Up arrow\"", output);
			}
		}

		[Fact]
		public void TheCreditsRollUntilAKeyIsPressed()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "click Credits", "wait 5", "show", "key Space", "show");
				Assert.Matches("label \\[[^]]*\\] \"Credits\"\n", output);
				// The first label printed belongs to the credits screen, so a New game after it
				// means the title menu came back after Space was pressed.
				Assert.True(output.LastIndexOf("\"New game\"") > output.IndexOf("label"), output);
			}
		}

		[Fact]
		public void AchievementsShowWhichAreUnlocked()
		{
			using (HostProcess host = new HostProcess())
			{
				// A profile with a milestone reached: the title's tick unlocks the first-milestone achievement.
				Directory.CreateDirectory(Path.Combine(host.FilesFolder, "Profile"));
				// The profile is written before the run, so the title reads it at start.
				File.WriteAllText(Path.Combine(host.FilesFolder, "Profile", "profile.sav"),
					"<save_state><scenarios><scenario_data><scenario_id value=\"valley\"/><milestones><milestone_data><id value=\"population_20\"/>" +
					"<game_mode_type value=\"Normal\"/></milestone_data></milestones></scenario_data></scenarios></save_state>");

				string output = host.run("wait 3", "click Achievements", "show");

				Assert.True(HostProcess.shows(output, "image", "icon_achievement_first_milestone"), output);
				Assert.True(HostProcess.shows(output, "image", "icon_achievement_tutorial_completed_locked"));
				Assert.True(HostProcess.shows(output, "label", "First Milestone"));
			}
		}

		[Fact]
		public void TheCommunityTabHasNoScenariosWithoutAPlatformClient()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "click New game", "click No", "click Community", "show");
				// Only the text from the last Community heading onward is searched, so scenario
				// names drawn on the earlier tab do not count.
				string community = output.Substring(output.LastIndexOf("\"Community\""));
				Assert.Contains("community scenarios", community);
				Assert.DoesNotContain("The Valley", community);
			}
		}

		[Fact]
		public void QuitEndsTheProgram()
		{
			using (HostProcess host = new HostProcess())
			{
				// Nothing after the click is read: the program has ended.
				string output = host.run("wait 3", "click Quit", "show");
				Assert.Equal("", output);
			}
		}

		[Fact]
		public void TheScreenshotKeyWritesAnImageAndCtrlShiftUHidesTheInterface()
		{
			using (HostProcess host = new HostProcess())
			{
				// SysReq is the Print Screen key, and the wait lets the file be written before
				// anything is checked. Both modifiers are held down while U is pressed.
				string output = host.run("wait 3", "key SysReq", "wait 10", "show", "down LeftControl", "down LeftShift", "key U", "show");

				string[] screenshots = Directory.GetFiles(Path.Combine(host.FilesFolder, "Screenshots"), "screenshot_*.png");
				Assert.Single(screenshots);
				// LoadImage replaces the 1 by 1 texture's size with the file's own, so width reads
				// the screenshot's width.
				Texture2D image = new Texture2D(1, 1, TextureFormat.RGB24, false);
				Assert.True(image.LoadImage(File.ReadAllBytes(screenshots[0])));
				Assert.Equal(1920, image.width);
				Assert.Contains("Screenshot saved: " + Path.GetFileName(screenshots[0]), output);
				// Only what follows the last message is checked, which is the screen after
				// Ctrl+Shift+U, where no button may be drawn.
				string hidden = output.Substring(output.LastIndexOf("Screenshot saved"));
				Assert.DoesNotContain("button", hidden);
			}
		}
	}
}
