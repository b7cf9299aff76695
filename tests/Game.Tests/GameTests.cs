using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A game from the title: new game, tutorial, the simulation, saving, loading and the way back,
	// played through the program as a player starts it.
	public class GameTests
	{
		// The quick panels count what they show on the game's tick, every 64 frames: a show waits that long.
		internal static readonly string[] NewGame = { "wait 3", "click New game", "click No", "click The Valley", "click Start", "until Press any key to continue", "key Space" };

		internal static string[] play(params string[] commands) => NewGame.Concat(commands).ToArray();

		// The names of the people in the activity panel (key 6), whose tooltips read "name (activity)"; two may bear the same name.
		private static string[] people(string output) =>
			Regex.Matches(output, "\"icon_primitive_human_[a-z_]+\" tooltip \"([A-Za-z]+) \\(").Select(m => m.Groups[1].Value).OrderBy(name => name).ToArray();

		[Fact]
		public void ANewGameLoadsBehindItsLoadingScreenAndIsPlayedOnAKey()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "click New game", "click No", "click The Valley", "click Start", "wait 1", "show",
					"until Press any key to continue", "show", "key Space", "wait 70", "show");

				string loading = output.Substring(0, output.IndexOf("Press any key"));
				Assert.True(HostProcess.shows(loading, "image", "loading_screen_default"), output);
				// A hint, over the progress bar.
				Assert.Matches("label \\[[^]]*\\] \"(Keep|Set|Tools|[A-Z])[^\"]+\\.\"\n", loading);
				string playing = output.Substring(output.LastIndexOf("Press any key"));
				Assert.True(HostProcess.shows(playing, "button", "Build"));
				Assert.True(HostProcess.shows(playing, "label", "Reach a population of 20"));
				Assert.Matches("label \\[[^]]*\\] \" 8\" tooltip \"Population: 8/0", playing);
			}
		}

		[Fact]
		public void TheSettlementLivesThroughTheSeasonsWhileTimeRunsAndStandsStillWhilePaused()
		{
			using (HostProcess host = new HostProcess())
			{
				// Paused, then at eight times the speed: a quarter year is 1200 s of game time.
				string output = host.run(play("key Space", "wait 12000", "show", "key Alpha4", "wait 12000", "show"));

				string paused = output.Substring(0, output.LastIndexOf("icon_build"));
				string later = output.Substring(output.LastIndexOf("icon_build"));
				Assert.Contains("tooltip \"Spring\"", paused);
				Assert.Contains("\"10\" tooltip \"SubCategoryAmounts:Meat\"", paused);
				Assert.Contains("tooltip \"Summer\"", later);
				// The settlers have eaten from the store.
				Assert.DoesNotContain("\"10\" tooltip \"SubCategoryAmounts:Meat\"", later);
			}
		}

		[Fact]
		public void TheQuickSaveKeyAndTheMenuWriteSavesWithTheirScreenshots()
		{
			using (HostProcess host = new HostProcess())
			{
				// A name in use asks before it is saved over: an older save of 7 people, which the quick save
				// leaves for the next free slot.
				TitleTests.writeSave(Path.Combine(host.FilesFolder, "Saves"), "quick1", "Older", System.DateTime.Now.AddHours(-1));
				string output = host.run(play("key F9", "wait 10", "show", "key F10", "click Save game", "click New save", "type Home", "click OK", "wait 10",
					"key F10", "click Save game", "click quick1", "click OK", "show", "click Yes", "wait 10", "show"));

				Assert.Contains("\"Game saved: quick2\"", output);
				Assert.Contains("\"Overwrite quick1?\"", output);
				foreach (string name in new[] { "quick1", "quick2", "Home" })
				{
					SavegameMetadata metadata = new SavegameMetadata();
					metadata.load(Path.Combine(host.FilesFolder, "Saves", name + ".sav"));
					Assert.True(metadata.isValid());
					Assert.Equal(8, metadata.Population);
					Texture2D screenshot = new Texture2D(1, 1, TextureFormat.RGB24, false);
					Assert.True(screenshot.LoadImage(metadata.Screenshot.getData()));
					Assert.Equal(120, screenshot.height);
				}
			}
		}

		[Fact]
		public void ContinueAndTheLoadPanelBringBackTheSavedSettlement()
		{
			using (HostProcess host = new HostProcess())
			{
				string saved = host.run(play("key Alpha4", "wait 3000", "key Space", "wait 70", "key Alpha6", "show", "key Alpha6", "key F9", "wait 10", "show"));
				string continued = host.run("wait 3", "click Continue", "until Press any key to continue", "key Space", "key Space", "wait 70", "key Alpha6", "show", "key Alpha6", "show");
				string loaded = host.run("wait 3", "click Load game", "wait 2", "click quick1", "until Press any key to continue", "key Space", "key Space", "wait 70", "key Alpha6", "show", "key Alpha6", "show");

				string[] settlers = people(saved);
				Assert.Equal(8, settlers.Length);
				Assert.Equal(settlers, people(continued));
				Assert.Equal(settlers, people(loaded));
				string store = Regex.Match(saved, "(label \\[[^]]*\\] \"[ 0-9]+\" tooltip \"[^\"]+\"\n)+").Value;
				Assert.Contains(store, continued);
				Assert.Contains(store, loaded);
			}
		}

		[Fact]
		public void QuittingGoesBackToTheTitleAndTheNextGameStartsClean()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run(play("key F10", "click Quit", "click Yes", "wait 5", "show", "click New game", "click No", "click The Valley", "click Start",
					"until Press any key to continue", "key Space", "wait 70", "show"));

				Assert.True(HostProcess.shows(output, "button", "Continue", false));
				string second = output.Substring(output.LastIndexOf("Continue"));
				Assert.Matches("label \\[[^]]*\\] \" 8\" tooltip \"Population: 8/0", second);
			}
		}
	}
}
