using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	// The player's jobs in the game's panels, played through the program as a player starts it.
	public class PanelsTests
	{
		private static readonly string[] NewGame = { "wait 3", "click New game", "click No", "click The Valley", "click River Bend",
			"click Start", "until Press any key to continue 1000000", "key Space", "wait 5" };

		private static string[] play(string[] start, params string[] commands)
		{
			string[] all = new string[start.Length + commands.Length];
			start.CopyTo(all, 0);
			commands.CopyTo(all, start.Length);
			return all;
		}

		// A new game quicksaved as the game writes it, with some of its values changed as given
		// (what a long play would have brought), then continued from the title.
		private static string[] continueSavedGame(HostProcess host, params string[] replacements)
		{
			host.run(play(NewGame, "key F9", "wait 30"));
			string save = WorldTests.latestSave(host);
			for (int i = 0; i < replacements.Length; i += 2)
			{
				Assert.Contains(replacements[i], save);
				save = save.Replace(replacements[i], replacements[i + 1]);
			}
			// The game reads a save that is not compressed as it is.
			File.WriteAllText(Path.Combine(host.FilesFolder, "Saves", "quick1.sav"), save);
			return new[] { "wait 3", "click Continue", "until Press any key to continue 1000000", "key Space", "wait 5" };
		}

		private static string after(string output, string marker)
		{
			int index = output.LastIndexOf(marker);
			Assert.True(index >= 0, marker + "\n" + output);
			return output.Substring(index);
		}

		[Fact]
		public void ResearchSpendsKnowledgeAndUnlocksWhatTheTechGives()
		{
			using (HostProcess host = new HostProcess())
			{
				// Without knowledge a tech is no button: clicking it does nothing.
				string output = host.run(play(NewGame, "key F7", "wait 1", "click icon_composite_tools", "wait 2", "show"));
				Assert.True(HostProcess.shows(output, "label", "EntityTypeRequirements:composite_tools"), output);
				Assert.DoesNotContain("Technology researched", output);

				string[] start = continueSavedGame(host, "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"20\"/>");
				output = host.run(play(start, "key F7", "wait 1", "click icon_composite_tools", "wait 2", "show",
					"key Escape", "click Work areas", "wait 1", "show"));
				Assert.Matches("label \\[[^]]*\\] \"15\" tooltip \"Knowledge points\"", output);
				Assert.True(HostProcess.shows(output, "label", "EntityTypeUnlocked:composite_tools"), output);
				Assert.Contains("\"Technology researched: Composite Tools\"", output);
				// Composite tools give axes: trees can be cut down.
				Assert.True(HostProcess.shows(after(output, "icon_work_area_gather_sticks"), "button", "Cut down trees"), output);
			}
		}

		[Fact]
		public void AnEraTechReachesAMilestoneThatTheProfileAndTheAchievementsKeep()
		{
			using (HostProcess host = new HostProcess())
			{
				string[] start = continueSavedGame(host, "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"20\"/>");
				string output = host.run(play(start, "key F7", "wait 1", "click icon_cereal_domestication", "wait 300", "show",
					"key F10", "wait 1", "click Quit", "click Yes", "wait 10", "click Achievements", "wait 1", "show"));

				// 20 - 15 for the era tech, + 2 for the milestone it reaches.
				Assert.Matches("label \\[[^]]*\\] \"7\" tooltip \"Knowledge points\"", output);
				string profile = File.ReadAllText(Path.Combine(host.FilesFolder, "Profile", "profile.sav"));
				Assert.Contains("<id value=\"neolithic_age\"/>", profile);
				string achievements = after(output, "\"Achievements\"");
				Assert.True(HostProcess.shows(achievements, "image", "icon_achievement_neolithic"), output);
				Assert.True(HostProcess.shows(achievements, "image", "icon_achievement_first_milestone"));

				// Without a platform client the achievements the profile implies come back at the next
				// start; the era's does not.
				output = host.run("wait 3", "click Achievements", "wait 1", "show");
				Assert.True(HostProcess.shows(output, "image", "icon_achievement_first_milestone"), output);
				Assert.True(HostProcess.shows(output, "image", "icon_achievement_neolithic_locked"));
			}
		}

		[Fact]
		public void ALimitIsChangedAndBelowZeroWrapsToUnlimited()
		{
			using (HostProcess host = new HostProcess())
			{
				// Fish starts at 10; the left arrow steps down through 5, 4, 3, 2, 1 and 0.
				string[] steps = { "key F4", "wait 1", "click 720 256", "wait 1", "show" };
				string[] down = { "click 720 256", "click 720 256", "click 720 256", "click 720 256", "click 720 256", "wait 1", "show",
					"click 720 256", "wait 1", "show" };
				string output = host.run(play(play(NewGame, steps), down));
				Assert.Contains("tooltip \"Fish: limit 5\"", output);
				string zero = after(output, "tooltip \"Fish: limit 0\"");
				Assert.Matches("label \\[[^]]*\\] \"Unlimited\" tooltip \"Fish: no limit\"", after(zero, "\"Limits\""));
			}
		}

		[Fact]
		public void RaidersComeAndTheAlertArmsTheSettlement()
		{
			using (HostProcess host = new HostProcess())
			{
				// The raid timer the valley sets, run down.
				string[] start = continueSavedGame(host, "<next_attack value=\"3.4028235E+38\"/>", "<next_attack value=\"5\"/>");
				string output = host.run(play(start, "key F6", "wait 1", "click icon_alert_level_alert", "wait 1", "show",
					"key Escape", "key Alpha4", "until Raiders are attacking! 100000", "show"));
				Assert.True(HostProcess.shows(output, "image", "alert_overlay"), output);
				Assert.Contains("\"Raiders are attacking!\"", output);
			}
		}

		[Fact]
		public void TheSettlementPanelsShowTheSettlement()
		{
			using (HostProcess host = new HostProcess())
			{
				// The charts take a sample every 400 s of game time, and draw once they have two: the
				// population's scale then tops its 8 people.
				string output = host.run(play(NewGame, "key F2", "wait 1", "show", "key F3", "wait 1", "show",
					"key Alpha4", "wait 5100", "key Alpha1", "key F5", "wait 1", "click icon_humans", "wait 1", "show"));
				Assert.Matches("label \\[[^]]*\\] \" 8\" tooltip \"Population\"", after(output, "\"Statistics\""));
				Assert.Contains("\"Food and drink\"", after(output, "\"Resources\""));
				Assert.Matches("label \\[474,352 108x108\\] \"[1-9]0\"", after(output, "\"Charts\""));
			}
		}

		[Fact]
		public void TheActivityListFollowsTheSettlersWhileItIsOpen()
		{
			using (HostProcess host = new HostProcess())
			{
				string[] start = continueSavedGame(host);
				// The list reads "name (activity)": opened at the start, it shows the first settler not drinking.
				string name = Regex.Match(WorldTests.latestSave(host), "<resident .*?<name value=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;
				string output = host.run(play(start, "key Alpha6", "wait 1", "show", "until ---- 1", "key Alpha4", "until " + name + " (Drinking) 100000", "show"));
				string[] screens = output.Split("not drawn: ----\n");
				Assert.False(HostProcess.shows(screens[0], "button", name + " (Drinking)"), screens[0]);
				Assert.True(HostProcess.shows(screens[1], "button", name + " (Drinking)"), output);
			}
		}

		[Fact]
		public void ATaskIsCancelledAndItsPlaceFocused()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run(play(NewGame, "click Work areas", "click Gather sticks", "drag 900 500 1100 700", "wait 300",
					"key Space", "key Alpha7", "wait 1", "show", "until ---- 1", "rclick 577 319", "wait 1", "show", "until ---- 1", "click icon_sticks", "wait 1", "show"));
				string[] screens = output.Split("not drawn: ----\n");
				// Between "Active tasks" and "Pending tasks": before the right click, then after it.
				string active(string screen) => screen.Substring(screen.IndexOf("Active tasks"), screen.IndexOf("Pending tasks") - screen.IndexOf("Active tasks"));
				Assert.Contains("Right click to cancel", active(screens[0]));
				Assert.DoesNotContain("Right click to cancel", active(screens[1]));
				// Focusing a task's place closes the panel.
				Assert.DoesNotContain("\"Tasks\"", screens[2]);
			}
		}

		[Fact]
		public void HelpOpensOnF1AndFollowsItsLinks()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run(play(NewGame, "key F1", "wait 1", "show", "click Resource limits", "wait 1", "show",
					"click Work areas", "wait 1", "show", "click Help", "click Technologies", "click Paleolithic", "click Composite Tools", "wait 1", "show"));
				string main = output.Substring(0, output.IndexOf("Resource limits\"") + 20);
				Assert.DoesNotContain("\"help_", main);
				Assert.Contains("Limits set how much", output);
				Assert.Contains("A work area marks", after(output, "\"Work areas\""));
				// A tech lists what needs it once, though both the axe and the axe's recipe need it.
				string tech = after(output, "\"Composite Tools\"");
				Assert.Single(Regex.Matches(tech, "button [^\n]* \"Flint Axe\""));
			}
		}

		[Fact]
		public void AQuickPanelIsCustomised()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run(play(NewGame, "click 1882 14", "wait 1", "click Defense", "wait 1", "show"));
				Assert.True(HostProcess.shows(output, "button", "Close all gates"), output);
				Assert.DoesNotContain("\"Knowledge: 0\"", output);
			}
		}

		[Fact]
		public void AWarningMessageOpensItsHelpAndIsDismissed()
		{
			using (HostProcess host = new HostProcess())
			{
				// A warning lasts two minutes, and each comes again a minute of game time later. A dismissed
				// one slides out in half a second.
				string output = host.run(play(NewGame, "until There is no flint 5000", "wait 100", "rclick There is no flint", "wait 30", "show", "until ---- 1",
					"until There is no flint 5000", "wait 100", "click There is no flint", "wait 2", "show"));
				string[] screens = output.Split("not drawn: ----\n");
				Assert.DoesNotContain("\"There is no flint\"", screens[0]);
				Assert.Matches("label \\[[^]]*\\] \"Flint\"", screens[1]);
			}
		}

		[Fact]
		public void ATraderVisitsWhenThePeriodRunsOutAndTradesWhenBothSidesGiveEnough()
		{
			using (HostProcess host = new HostProcess())
			{
				string[] start = continueSavedGame(host, "<time_to_trader value=\"4800\"/>", "<time_to_trader value=\"-1\"/>");
				// Paused once the traders stand still. The settlement lies by the camera's bound, so the camera
				// is turned about before the message focuses it: the trader's head is then at 960,476.
				string output = host.run(play(start, "key Alpha4", "until A trader has arrived 30000", "key Alpha1", "wait 500", "key Space",
					"down Q", "wait 75", "up Q", "wait 100", "click A trader has arrived", "wait 300", "click 960 476", "wait 2",
					// The trader's first goods for nothing: OK stays disabled.
					"click 646 279", "click OK", "wait 2", "show", "until ---- 1",
					// Two sticks for goods worth 1, at most 2 with the commission.
					"click icon_sticks", "click icon_sticks", "wait 1", "show", "until ---- 1", "click OK", "wait 70", "show"));
				string[] screens = output.Split("not drawn: ----\n");
				Assert.True(HostProcess.shows(screens[0], "label", "Trader's goods"), output);
				Assert.True(HostProcess.shows(screens[0], "button", "OK", false));
				Assert.True(HostProcess.shows(screens[1], "button", "OK"), screens[1]);
				Assert.DoesNotContain("Trader's goods", screens[2]);
				// 15 sticks less two, and one more if the trader's goods were sticks.
				Assert.Matches("label \\[[^]]*\\] \"1[34]\" tooltip \"Sticks\"", screens[2]);
			}
		}

		[Fact]
		public void TheTutorialLocksTheInterfaceMarksEachStepAndEndsCompleted()
		{
			using (HostProcess host = new HostProcess())
			{
				string output = host.run("wait 3", "click Tutorial", "until Press any key to continue 1000000", "key Space", "wait 5", "click OK",
					// The work area is the step: Build is locked and clicking it opens nothing.
					"until Gathering 1000", "click OK", "click icon_build", "wait 2", "show", "until ---- 1",
					"click Work areas", "click Gather sticks", "drag 900 500 1100 700", "until Shelter 1000", "click OK", "wait 5",
					"click icon_build", "click icon_buildable_category_residence", "click icon_tent", "move 960 700", "wait 3", "click 960 700",
					"key Alpha4", "until Knowledge 30000", "click OK", "wait 2", "show", "until ---- 1",
					// The camera goes to the marker at the water's edge; saved paused once it is there.
					"key F7", "click icon_composite_tools", "key Escape", "until Animals 1000", "show", "click OK", "key Space", "wait 200", "key F9", "wait 30");
				string[] screens = output.Split("not drawn: ----\n");
				Assert.True(HostProcess.shows(screens[0], "button", "Build", false), screens[0]);
				Assert.True(HostProcess.shows(screens[0], "image", "ui_marker"));
				Assert.DoesNotContain("icon_buildable_category_residence", screens[0]);
				// The tent gives the knowledge that composite tools cost in the tutorial. Read as its message
				// slides in: a seventh message, such as a random warning, dismisses it.
				Assert.Contains("\"First Tent built\\n+2 knowledge\"", screens[1]);
				Assert.True(HostProcess.shows(screens[2], "label", "Animals"), screens[2]);
				// Right clicks now order the donkey, and no longer the settlers.
				string save = WorldTests.latestSave(host);
				Assert.Contains("<gameplay_flags value=\"AnimalControl\"/>", save);
				Assert.Contains("<controllable_animal value=\"donkey\"/>", save);

				// The donkey comes on a circle round the settlement, at a place that the count of things there
				// decides: here it is put where the game once placed it, by the settlement's side of the marker
				// and out of its reach (clicked at 954,391; the marker at 960,593).
				string donkey = "(<entity_type value=\"donkey\"/>\\s*<derived_state>\\s*<transform position=\")[^\"]*";
				output = host.run(play(WorldTests.continueEdited(host, save, donkey, "${1}474.5458,24.880434,517.53265"), "key Space",
					"wait 2", "click 954 391", "wait 5", "rclick 960 593", "wait 2", "show", "key Space", "until Well done 5000", "click OK",
					"until New game 1000", "wait 10", "click Achievements", "wait 1", "show"));
				Assert.True(HostProcess.shows(output, "label", "Walking"), output);
				// The tutorial's end records it as completed.
				Assert.True(HostProcess.shows(after(output, "\"Achievements\""), "image", "icon_achievement_tutorial_completed"), output);
				Assert.Contains("<scenario_id value=\"tutorial\"/>", File.ReadAllText(Path.Combine(host.FilesFolder, "Profile", "profile.sav")));
			}
		}

		[Fact]
		public void AStormComesToTheValleyWhenItsTimerRunsOutAndPlaysOn()
		{
			using (HostProcess host = new HostProcess())
			{
				// The disasters' timers, in the order blizzard, storm, as a year's play leaves them: the storm's
				// at its last second. Its lightning strikes from its seventh second on.
				string manager = "<disaster_manager type=\"DawnOfMan.DisasterManager\">";
				string[] start = continueSavedGame(host, manager, manager + "<next_disasters values=\"9600 1\"/>");
				string output = host.run(play(start, "until A storm is coming 3000", "show", "wait 1000", "key F9", "wait 30"));
				Assert.True(HostProcess.shows(output, "label", "A storm is coming"), output);
				string save = WorldTests.latestSave(host);
				Assert.Contains("<disaster_index value=\"1\"/>", save);
				Assert.Contains("<weather value=\"Storm\"/>", save);
			}
		}
	}
}
