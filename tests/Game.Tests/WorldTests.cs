using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The player's jobs in the world, played through the program from the title menu. The free play's
	// river location is always the same terrain and the camera starts over the settlement, so these
	// screen points are fixed: 960,540 a heap of sticks on the ground; 960,700 free ground ahead of
	// the settlers (what is placed there is clicked at 931,718, its top at 931,704); 1100,600 free ground (a work area
	// placed there has its post at 1093,560); 1350..1750 the river's shallow water; 400,200 nothing
	// within reach.
	public class WorldTests
	{
		static readonly string[] StartGame = { "wait 3", "click New game", "click No", "click The Valley", "click River Bend", "click Start",
			"until Press any key to continue", "key Space", "wait 20" };

		static readonly string[] PlaceTent = { "click Build", "click icon_buildable_category_residence", "click icon_tent", "move 960 700", "wait 3", "click 960 700", "wait 5" };

		static readonly string[] PlaceGatherArea = { "click icon_work_area", "click icon_work_area_gather_sticks", "move 1100 600", "wait 3", "click 1100 600", "wait 20" };

		// The settlers work at the highest speed until what their work brings is drawn, however long they
		// take over other needs first.
		static string[] letThemWorkUntil(string done) => new[] { "key Alpha4", "until " + done + " 100000", "key Alpha1", "wait 5" };

		// Shows the screen, and ends what it printed with a line of its own (a wait for nothing).
		static readonly string[] Show = { "show", "until ---- 1" };

		// What each Show printed, in order.
		static string[] play(params string[][] parts)
		{
			using (HostProcess host = new HostProcess())
				return play(host, StartGame, parts);
		}

		static string[] play(HostProcess host, string[] start, params string[][] parts) =>
			host.run(start.Concat(parts.SelectMany(part => part)).ToArray()).Split("not drawn: ----\n");

		static string[] steps(params string[] commands) => commands;

		// The techs researched in the knowledge panel (F7), which is closed again.
		static string[] research(params string[] techs) =>
			new[] { "key F7", "wait 1" }.Concat(techs.SelectMany(tech => steps("click icon_" + tech, "wait 2"))).Concat(steps("key Escape", "wait 2")).ToArray();

		// The plant sown on a field dragged ahead of the settlers, as the Plant button offers it.
		static string[] sow(string plant) => steps("click Plant", "wait 2", "click icon_" + plant, "drag 900 700 1050 760", "wait 2", "click icon_ok");

		// A new game quicksaved paused after its first frames, as the game writes it: the settlers
		// still stand where they were placed (an adult without tools clicked at 366,914, one with a
		// spear at 583,623 and another at 499,737).
		static string quicksave(HostProcess host)
		{
			host.run(StartGame.Take(8).Concat(steps("wait 5", "key Space", "key F9", "wait 30")).ToArray());
			return latestSave(host);
		}

		// The newest save's text, read as the game reads it (compressed or not).
		internal static string latestSave(HostProcess host)
		{
			string path = Directory.GetFiles(Path.Combine(host.FilesFolder, "Saves"), "*.sav").OrderBy(File.GetLastWriteTimeUtc).Last();
			return Encoding.UTF8.GetString(Util.decompressData(File.ReadAllBytes(path)));
		}

		// The save with what a longer play would have brought (each pattern found once, or as
		// often as given), continued from the title: the game reads a save that is not compressed
		// as it is. The save is left as the only one, so that Continue takes it.
		internal static string[] continueEdited(HostProcess host, string save, params string[] edits)
		{
			for (int i = 0; i < edits.Length; i += 2)
			{
				Assert.Matches(new Regex(edits[i], RegexOptions.Singleline), save);
				save = new Regex(edits[i], RegexOptions.Singleline).Replace(save, edits[i + 1], 1);
			}
			string folder = Path.Combine(host.FilesFolder, "Saves");
			foreach (string file in Directory.GetFiles(folder, "*.sav"))
				File.Delete(file);
			File.WriteAllText(Path.Combine(folder, "quick1.sav"), save);
			return new[] { "wait 3", "click Continue", "until Press any key to continue", "key Space", "wait 5" };
		}

		// A resource as the game writes it, up to its type's name.
		const string Resource = "(<resource type=\"DawnOfMan.Resource\">\\s*<id value=\"\\d+\"/>\\s*<entity_type value=\")";

		// A deer led to free ground ahead of the settlers (clicked at 1200,780), facing along the axes.
		const string Deer = "(<entity_type value=\"deer\"/>\\s*<derived_state>\\s*<transform position=\")[^\"]*\" rotation=\"[^\"]*";
		const string DeerAhead = "${1}384.0623,23.914316,290.7847\" rotation=\"0,0,0,1";

		static int count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

		[Fact]
		public void TheCameraMovesWithTheKeysAndCirclesAFocusedStructure()
		{
			string[] screens = play(PlaceGatherArea, steps("click 1093 560", "wait 5"), Show, steps("click 400 200", "wait 20",
				// Forward for half a second: the work area's post is no longer under the point.
				"down W", "wait 25", "up W", "wait 50", "click 1093 560", "wait 5"), Show,
				// Back: the tent placed ahead, and the camera button of its panel.
				steps("down S", "wait 25", "up S", "wait 50"), PlaceTent, steps("click 931 718", "wait 5"), Show,
				steps("click icon_camera", "wait 80"), Show, steps("key Escape", "wait 80"), Show);

			Assert.True(HostProcess.shows(screens[0], "label", "Gather sticks"), screens[0]);
			Assert.False(HostProcess.shows(screens[1], "label", "Gather sticks"), screens[1]);
			Assert.True(HostProcess.shows(screens[2], "label", "Tent"), screens[2]);
			// Circling the tent the interface is hidden; Escape gives the free camera and the menu back.
			Assert.False(HostProcess.shows(screens[3], "button", "Build") || HostProcess.shows(screens[3], "label", "Tent"), screens[3]);
			Assert.True(HostProcess.shows(screens[4], "button", "Build"), screens[4]);
		}

		[Fact]
		public void AClickSelectsOneThingADoubleClickItsKindNearbyAndABoxTheSettlers()
		{
			// Paused, so that no settler walks between the camera and what is clicked.
			string[] screens = play(steps("key Space", "click 960 540", "wait 5"), Show, steps("wait 20", "click 400 200", "wait 5"), Show,
				steps("wait 20", "drag 250 480 850 1000", "wait 5"), Show, steps("wait 20", "click 960 540", "click 960 540", "wait 5"), Show);

			// One heap of sticks on the ground, inspected, with its order.
			Assert.True(HostProcess.shows(screens[0], "label", "Sticks"), screens[0]);
			Assert.True(HostProcess.shows(screens[0], "button", "Gather"));
			// A click on nothing clears the selection: the main menu is back.
			Assert.True(HostProcess.shows(screens[1], "button", "Build"), screens[1]);
			Assert.DoesNotContain("Gather", screens[1]);
			// The box holds settlers and sticks: only the settlers are taken, each with a button.
			Assert.True(count(screens[2], "icon_primitive_human_") >= 4, screens[2]);
			Assert.DoesNotContain("icon_sticks\" tooltip \"Sticks\\nClick", screens[2]);
			Assert.True(count(screens[3], "\"Sticks\\nClick to select only this one.") > 1, screens[3]);
		}

		[Fact]
		public void ARightClickOnAShelterSendsTheSelectedSettlersInside()
		{
			string[] screens = play(steps("key Space"), PlaceTent, steps("click 931 718"), letThemWorkUntil("Room for 4 people"),
				// With nothing selected a right click orders nobody.
				steps("click 400 200", "wait 20", "rclick 931 704", "wait 5"), Show,
				// The tent is selected again while they are on their way, and shows them once inside. Its
				// top is clicked: the settlers who built it stand around its foot.
				steps("drag 100 150 1800 900", "wait 20", "rclick 931 704", "wait 5", "click 400 200", "wait 20", "click 931 704", "wait 600"), Show);

			Assert.True(HostProcess.shows(screens[0], "button", "Build"), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "label", "Tent"), screens[1]);
			Assert.Matches("label \\[[^]]*\\] \"\" tooltip \"Entity:\\d+\"", screens[1]);
		}

		[Fact]
		public void TheSelectionsActionsRaiseThePriorityAndDismantle()
		{
			// Placed paused, so that no builder stands before it when it is clicked; it stays selected
			// while it is built and dismantled.
			string[] screens = play(steps("key Space"), PlaceTent, steps("click 931 718", "wait 5"), Show, steps("click icon_context_action_priority_up", "wait 5"), Show,
				letThemWorkUntil("icon_context_action_recycle"), steps("click icon_context_action_recycle", "wait 5"), Show, letThemWorkUntil("Build"), Show);

			Assert.True(HostProcess.shows(screens[0], "button", "Raise priority"), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "button", "Lower priority"), screens[1]);
			// Dismantling can be called off until it is done; then the tent is gone.
			Assert.Contains("tooltip \"Cancel: Dismantle", screens[2]);
			Assert.False(HostProcess.shows(screens[3], "label", "Tent"), screens[3]);
		}

		[Fact]
		public void ABuildingPlacedWhereItCanStandIsBuiltByTheSettlers()
		{
			string[] screens = play(
				// In the river a tent cannot stand.
				steps("click Build", "click icon_buildable_category_residence", "click icon_tent", "move 1615 650", "wait 3", "click 1615 650", "wait 2"), Show,
				steps("key Space"), PlaceTent, steps("click 931 718", "wait 5"), Show, letThemWorkUntil("Room for 4 people"), Show);

			Assert.True(HostProcess.shows(screens[0], "label", "It cannot be placed there"), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "button", "Cancel construction"), screens[1]);
			Assert.True(HostProcess.shows(screens[2], "label", "4"), screens[2]);
			Assert.Contains("Room for 4 people", screens[2]);
		}

		[Fact]
		public void AWallIsDraggedOutAndABridgeSpansTheRiver()
		{
			string[] bridge = { "click Build", "click icon_buildable_category_transport", "click icon_bridge" };
			string[] screens = play(bridge, steps("drag 800 700 1100 700", "wait 2"), Show, steps("click icon_cancel", "wait 2"),
				bridge, steps("drag 1350 700 1750 650", "wait 2"), Show, steps("click icon_ok", "wait 5", "click 1615 650", "wait 5"), Show,
				steps("click 400 200", "wait 20", "click Build", "click icon_buildable_category_defensive", "click icon_palisade", "drag 800 700 1100 700",
					"click icon_ok", "wait 5", "click 805 722", "wait 5"), Show);

			// On land both ends have no water: the bridge cannot be placed.
			Assert.True(HostProcess.shows(screens[0], "button", "Place", false), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "button", "Place"), screens[1]);
			Assert.True(HostProcess.shows(screens[2], "label", "Bridge"), screens[2]);
			Assert.True(HostProcess.shows(screens[2], "button", "Cancel construction"));
			// The wall's pieces, selected together.
			Assert.True(count(screens[3], "\"Palisade\\nClick to select only this one.") > 3, screens[3]);
		}

		[Fact]
		public void AWorkAreaIsPlacedEditedAndRemoved()
		{
			string[] screens = play(steps("click icon_work_area", "wait 2"), Show, PlaceGatherArea, steps("click 1093 560", "wait 5"), Show,
				steps("click icon_context_action_edit_work_area", "wait 5"), Show, steps("move 1100 600", "wait 3", "click 1100 600", "wait 20",
				"click 1093 560", "wait 5", "key Delete", "wait 5", "click 1093 560", "wait 5"), Show);

			// Felling trees needs composite tools.
			Assert.True(HostProcess.shows(screens[0], "button", "Action:Cut down trees:composite_tools", false), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "label", "Gather sticks"), screens[1]);
			Assert.True(HostProcess.shows(screens[1], "label", "1"));
			// Editing takes the area up again to be placed anew.
			Assert.Contains("to change the size of the area.", screens[2]);
			Assert.False(HostProcess.shows(screens[3], "label", "Gather sticks"), screens[3]);
		}

		[Fact]
		public void AWorkshopCraftsWhatItHasTheMaterialsFor()
		{
			using HostProcess host = new HostProcess();
			// From the autumn on, no one hands in a warm outfit, and one without goes to get one.
			string[] start = continueEdited(host, quicksave(host), "<time_of_year value=\"[^\"]*\"", "<time_of_year value=\"0.5\"");
			string[] screens = play(host, start, steps("key Space", "click Build", "click icon_buildable_category_production", "click icon_outfitter", "move 960 700", "wait 3", "click 960 700"),
				steps("wait 5", "click 931 718"), letThemWorkUntil("icon_skins_outfit"), steps("click icon_skins_outfit", "click icon_linen_outfit", "wait 5"), Show,
				steps("rclick Making Linen Outfit. Right click to cancel.", "wait 5"), Show,
				// The queued outfit's bar fills while a settler makes it; the activity panel (key 6) says who.
				steps("key Alpha4", "until button_bar 20000", "key Alpha6", "wait 2"), Show,
				steps("key Alpha6", "wait 1500", "key Alpha1", "wait 5"), Show, steps("key F9", "wait 30"));

			// Outfits are made by hand: a queued one can be called off by a right click.
			Assert.True(HostProcess.shows(screens[0], "button", "Making Skins Outfit. Right click to cancel."), screens[0]);
			Assert.True(HostProcess.shows(screens[0], "button", "Making Linen Outfit. Right click to cancel."));
			Assert.DoesNotContain("Making Linen Outfit", screens[1]);
			Assert.True(HostProcess.shows(screens[1], "button", "Making Skins Outfit. Right click to cancel."), screens[1]);
			Assert.Matches("tooltip \"[A-Za-z]+ \\(Making Skins Outfit\\)\"", screens[2]);
			// Two raw skins made a seventh skins outfit.
			Assert.Matches("label \\[[^]]*\\] \" 7\" tooltip \"Skins Outfit\"", screens[3]);
			Assert.Matches("label \\[[^]]*\\] \" 2\" tooltip \"Skin\"", screens[3]);
			// A child (14 or 15), given none at the start, comes for the new one and wears it, however long the
			// settlers' other needs keep it; each adult (2 to 7) still wears the outfit given at the start.
			string wearers = outfitContainers(latestSave(host));
			for (int i = 0; i < 8 && !Regex.IsMatch(wearers, "^1[45]:0 "); i++)
			{
				host.run(continueEdited(host, latestSave(host)).Concat(steps("key Alpha4", "wait 500", "key Alpha1", "key F9", "wait 30")).ToArray());
				wearers = outfitContainers(latestSave(host));
			}
			Assert.Matches("^1[45]:0 2:2 3:2 4:2 5:2 6:2 7:2$", wearers);
		}

		// Where each skins outfit is: a wearer's id and slot, or none.
		static string outfitContainers(string save) => string.Join(" ", Regex.Matches(save, "\"skins_outfit\"/>\\s*<derived_state>.*?<container value=\"([^\"]*)\"", RegexOptions.Singleline)
			.Select(match => match.Groups[1].Value).OrderBy(wearer => wearer, System.StringComparer.Ordinal));

		[Fact]
		public void TheSpeedKeysAndButtonsSetTheSpeedAndSpacePauses()
		{
			string[] screens = play(steps("key Alpha2"), Show, steps("key Space"), Show, steps("key Space"), Show,
				steps("click icon_speed", "click icon_timescale4", "move 960 300"), Show);

			Assert.True(HostProcess.shows(screens[0], "label", "Speed x2"), screens[0]);
			Assert.True(HostProcess.shows(screens[1], "label", "Pause"), screens[1]);
			// The chosen speed comes back.
			Assert.True(HostProcess.shows(screens[2], "label", "Speed x2"), screens[2]);
			Assert.True(HostProcess.shows(screens[3], "label", "Speed x4"), screens[3]);
		}

		[Fact]
		public void PrimalVisionStopsTimeUntilItIsLeft()
		{
			// The season's bar grows with game time.
			string[] screens = play(steps("key Alpha4", "wait 200"), Show, steps("key Tab", "wait 1000"), Show, steps("key Tab", "wait 1000"), Show);

			string[] bars = screens.Take(3).Select(screen => Regex.Match(screen, "image \\[1748,16 (\\d+)x8\\]").Groups[1].Value).ToArray();
			Assert.Equal(bars[0], bars[1]);
			Assert.True(int.Parse(bars[2]) > int.Parse(bars[1]), string.Join(" ", bars));
		}

		// A sledge on free ground (clicked at 1100,590) with a log on it, and a log lying ahead (at
		// 960,688), as the game writes them.
		const string SledgeAndLog = "<transport type=\"DawnOfMan.Transport\"><id value=\"500\"/><entity_type value=\"sledge\"/><derived_state><transform position=\"382.3,24.87378,303\" rotation=\"0,0,0,1\"/><stats><stat stat_type=\"Condition\" value=\"1\"/></stats><slot_storage><slots><slot><entities values=\"502\"/></slot><slot></slot><slot></slot><slot></slot></slots></slot_storage><container value=\"none\"/><active value=\"True\"/><status_flags value=\"None\"/><derived_state><build_progress value=\"1\"/><recycle_progress value=\"0\"/><next_prop_update value=\"0\"/><variant value=\"0\"/><wall_model value=\"Count\"/><builder_count value=\"0\"/><derived_state><load_visible value=\"False\"/><producer_structure value=\"0\"/></derived_state></derived_state><high_priority value=\"False\"/></derived_state><destroyed value=\"False\"/><team value=\"Player\"/></transport>"
			+ "<resource type=\"DawnOfMan.Resource\"><id value=\"501\"/><entity_type value=\"log\"/><derived_state><transform position=\"376,25.283752,294.6\" rotation=\"0,0,0,1\"/><stats><stat stat_type=\"Condition\" value=\"1\"/></stats><container value=\"none\"/><active value=\"True\"/><status_flags value=\"None\"/><derived_state><cooked value=\"False\"/><indestructible value=\"False\"/><locked value=\"False\"/><unstored_time value=\"0\"/></derived_state><high_priority value=\"False\"/></derived_state><destroyed value=\"False\"/><team value=\"Player\"/></resource>"
			+ "<resource type=\"DawnOfMan.Resource\"><id value=\"502\"/><entity_type value=\"log\"/><derived_state><transform position=\"382.3,24.87378,303\" rotation=\"0,0,0,0\"/><stats><stat stat_type=\"Condition\" value=\"1\"/></stats><container value=\"500:0\"/><active value=\"False\"/><status_flags value=\"None\"/><derived_state><cooked value=\"False\"/><indestructible value=\"False\"/><locked value=\"False\"/><unstored_time value=\"0\"/></derived_state><high_priority value=\"False\"/></derived_state><destroyed value=\"False\"/><team value=\"Player\"/></resource>";

		[Fact]
		public void ARightClickSendsASettlerToPickUpALogAndAnotherToPullASledge()
		{
			using (HostProcess host = new HostProcess())
			{
				string save = quicksave(host);
				string output = host.run(continueEdited(host, save, "</entities>", SledgeAndLog + "</entities>").Concat(steps("key Space", "wait 20",
					// Fishing in the river needs a fishing rod, which nobody has.
					"click 366 914", "wait 20", "rclick 1615 650", "wait 2", "show", "wait 20", "rclick 960 688", "wait 2", "show",
					"wait 20", "click 499 737", "wait 20", "rclick 1100 590", "wait 2", "show", "key Space", "key Alpha4", "wait 3000", "key F9", "wait 30")).ToArray());

				string[] screens = output.Split("label [650,1038 1246x24] ");
				Assert.Contains("\"Fish: no tools available\"", screens[1]);
				Assert.StartsWith("\"Going to get Log\"", screens[2]);
				Assert.StartsWith("\"Going to Sledge\"", screens[3]);
				// Whoever pulls the sledge (a settler may first leave it to fetch an outfit, and another
				// take it up) brings its log to the storage (at 364,274), stores it and leaves the sledge there.
				string sledge = Regex.Match(latestSave(host), "<entity_type value=\"sledge\"/>.*?</transport>", RegexOptions.Singleline).Value;
				float[] at = Regex.Match(sledge, "position=\"([^\"]*)\"").Groups[1].Value.Split(',').Select(value => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				Assert.True(System.Math.Abs(at[0] - 364) < 5 && System.Math.Abs(at[2] - 274) < 5, sledge);
				Assert.DoesNotContain("<entities", sledge);
			}
		}

		[Fact]
		public void ArmedSettlersAttackAnAnimalThatAttacksTheSettlementAndAControllableAnimalObeys()
		{
			using (HostProcess host = new HostProcess())
			{
				string save = quicksave(host);
				string output = host.run(continueEdited(host, save, Deer + "(\"(?:(?!</animal>).)*?<status_flags value=\")None", DeerAhead + "$2AttackingSettlement")
					.Concat(steps("key Space", "wait 20", "click 583 623", "wait 20", "rclick 1200 780", "wait 2", "show", "key Space", "until Shooting at Deer 5000", "show")).ToArray());
				Assert.True(HostProcess.shows(output, "label", "Going to Deer"), output);
				Assert.True(HostProcess.shows(output, "label", "Shooting at Deer"));

				// Where a scenario lets the player lead an animal kind, right clicks order those
				// animals and no longer the settlers.
				output = host.run(continueEdited(host, save, Deer, DeerAhead, "<gameplay_flags value=\"None\"/>", "<gameplay_flags value=\"AnimalControl\"/>",
					"<controllable_animal value=\"\"/>", "<controllable_animal value=\"deer\"/>").Concat(steps("key Space", "wait 20",
					"click 1200 780", "wait 20", "show", "rclick 960 700", "wait 2", "show", "key Space", "until Idle 5000", "show")).ToArray());
				string[] screens = output.Split("label [1636,1014 266x48] ");
				Assert.StartsWith("\"Idle\"", screens[1]);
				Assert.StartsWith("\"Walking\"", screens[2]);
				Assert.StartsWith("\"Idle\"", screens[3]);
			}
		}

		[Fact]
		public void AGateOfLogsIsBuiltClosedOpenedAndRepaired()
		{
			using (HostProcess host = new HostProcess())
			{
				// Ten logs in the storage instead of the berries; the gate is placed ahead, and its
				// box is clicked at 874,715.
				string save = quicksave(host);
				save = Regex.Replace(save, Resource + "berries", "${1}log");
				host.run(continueEdited(host, save).Concat(steps("wait 20", "click Build", "click icon_buildable_category_defensive", "click icon_palisade_gate",
					"move 960 700", "wait 3", "click 960 700", "wait 5", "click 874 715")).Concat(letThemWorkUntil("icon_context_action_open_close")).Concat(steps("key F9", "wait 30")).ToArray());

				// Worn down to a third of its condition: it shows the repair action, and the settlers repair it.
				string gate = "(<entity_type value=\"palisade_gate\"/>\\s*<derived_state>\\s*<transform [^>]*>\\s*<stats>\\s*<stat stat_type=\"Condition\" value=\")1\"";
				string output = host.run(continueEdited(host, latestSave(host), gate, "${1}0.3\"").Concat(steps("wait 20", "click 874 715", "wait 5", "show",
					// A second toggle while the gate still moves is ignored.
					"click icon_context_action_open_close", "wait 20", "click icon_context_action_open_close", "wait 5", "key F9", "wait 30")).ToArray());
				Assert.True(HostProcess.shows(output, "button", "Repair"), output);
				Assert.Contains("image [1634,968 47x12] \"bar_horizontal\"", output);
				Assert.Contains("<open value=\"False\"/>", latestSave(host));

				output = host.run(steps("wait 3", "click Continue", "until Press any key to continue", "key Space", "wait 20", "click 874 715", "wait 300",
					"click icon_context_action_open_close", "wait 100", "key F9", "wait 30", "key Alpha4", "wait 3000", "key Alpha1", "wait 5", "show"));
				Assert.Contains("<open value=\"True\"/>", latestSave(host));
				Assert.True(int.Parse(Regex.Match(output, "image \\[1634,968 (\\d+)x12\\] \"bar_horizontal\"").Groups[1].Value) > 47, output);
			}
		}

		[Fact]
		public void ATentIsUpgradedToAHutByTheSettlers()
		{
			using (HostProcess host = new HostProcess())
			{
				// Knowledge to research thatching, which the hut needs, and in the storage more than the hut takes
				// (what a settler carries off to eat is lost): logs and straw instead of the raw meat, mud instead
				// of half the berries, and sticks instead of the skins that the tent leaves, whatever the fires of
				// settlers sheltering burn.
				string save = quicksave(host);
				save = new Regex(Resource + "raw_meat").Replace(save, "${1}log", 5);
				save = Regex.Replace(save, Resource + "raw_meat", "${1}straw");
				save = new Regex(Resource + "berries").Replace(save, "${1}mud", 5);
				save = new Regex(Resource + "raw_skin").Replace(save, "${1}sticks", 3);
				string output = host.run(continueEdited(host, save, "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"20\"/>")
					.Concat(research("thatching")).Concat(PlaceTent)
					.Concat(steps("click 931 718", "wait 5")).Concat(letThemWorkUntil("Upgrade:hut")).Concat(Show).Concat(steps("click Upgrade:hut", "wait 5")).Concat(Show)
					.Concat(letThemWorkUntil("Build")).Concat(letThemWorkUntil("icon_hut")).Concat(Show).ToArray());

				// The tent, selected while it was placed, is taken down (the selection with it) and a hut stands in
				// its place, as the message of the first hut built shows: room for 6 instead of 4.
				string[] screens = output.Split("not drawn: ----\n");
				Assert.True(HostProcess.shows(screens[0], "button", "Upgrade:hut"), screens[0]);
				Assert.Matches("Population: \\d+/4", screens[0]);
				Assert.Contains("tooltip \"Cancel: Upgrade", screens[1]);
				Assert.Matches("Population: \\d+/6", screens[2]);
			}
		}

		[Fact]
		public void FieldsArePlantedOnceCerealDomesticationIsResearched()
		{
			using (HostProcess host = new HostProcess())
			{
				// Without the tech the Plant button is disabled.
				string save = quicksave(host);
				string output = host.run(continueEdited(host, save, "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"20\"/>")
					.Concat(steps("show")).Concat(research("cereal_domestication")).Concat(sow("wheat"))
					.Concat(steps("wait 70", "key Alpha7", "wait 2", "show", "key Alpha7",
					// Planted in spring, wheat grows through the summer and is ripe in autumn.
					"key Alpha4", "wait 17000", "key Alpha1", "wait 70", "key Alpha7", "wait 2", "show")).ToArray());

				string[] screens = output.Split("\"Tasks\"");
				Assert.True(HostProcess.shows(screens[0], "button", "Action:Plant:cereal_domestication", false), screens[0]);
				Assert.Equal(4, count(screens[1], "\"icon_plant\" tooltip \"Plant\\nRight click to cancel\""));
				// Harvesting needs sickles: the ripe field waits.
				Assert.Equal(4, count(screens[2], "\"icon_harvest\" tooltip \"Harvest\\nRight click to cancel\""));
			}
		}

		[Fact]
		public void LentilsArePlantedOncePulseDomesticationIsResearched()
		{
			using (HostProcess host = new HostProcess())
			{
				// With cereals domesticated the Plant panel shows lentils, disabled until pulses are.
				string output = host.run(continueEdited(host, quicksave(host), "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"30\"/>")
					.Concat(research("cereal_domestication"))
					.Concat(steps("click Plant", "wait 2", "show")).Concat(research("pulse_domestication")).Concat(sow("lentil"))
					.Concat(steps("wait 70", "key Alpha7", "wait 2", "show")).ToArray());

				string[] screens = output.Split("\"Tasks\"");
				Assert.True(HostProcess.shows(screens[0], "button", "Action:Lentil:pulse_domestication", false), screens[0]);
				Assert.Equal(4, count(screens[1], "\"icon_lentil\" tooltip \"Lentil\""));
			}
		}

		[Fact]
		public void TheCollectTanninAreaBringsWillowBarkToTheStorageOnceTanningIsKnown()
		{
			using (HostProcess host = new HostProcess())
			{
				// The area over the nearest willows, on the river bank 176 m from the storage; tanning
				// is researched after cereals (the Neolithic).
				string area = "<work_areas><work_area><position value=\"529.6,26.5,334.5\"/><radius value=\"25\"/><work_area_type_index value=\"8\"/>"
					+ "<max_tasks value=\"1\"/><id value=\"1\"/></work_area></work_areas>";
				host.run(continueEdited(host, quicksave(host), "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"30\"/>", "<work_areas/>", area)
					.Concat(research("cereal_domestication", "tanning"))
					.Concat(letThemWorkUntil("Tannin")).Concat(steps("key Alpha4", "wait 3000", "key F9", "wait 30")).ToArray());

				string save = latestSave(host);
				string storage = Regex.Match(save, "<id value=\"(\\d+)\"/>\\s*<entity_type value=\"storage\"/>").Groups[1].Value;
				Assert.Matches("\"tannin\"/>\\s*<derived_state>\\s*<transform [^>]*>\\s*<stats>\\s*<stat [^>]*>\\s*</stats>\\s*<container value=\"" + storage + ":", save);
			}
		}

		[Fact]
		public void FlaxSownInSpringIsHarvestedForLinenInAutumn()
		{
			using (HostProcess host = new HostProcess())
			{
				// Cereals domesticated (the Plant button), and sickles in the storage instead of skins.
				string save = new Regex(Resource + "raw_skin").Replace(quicksave(host), "${1}flint_sickle", 3);
				string output = host.run(continueEdited(host, save, "<knowledge_amount value=\"0\"/>", "<knowledge_amount value=\"20\"/>")
					.Concat(research("cereal_domestication")).Concat(sow("flax")).Concat(letThemWorkUntil("Linen")).Concat(Show).ToArray());

				Assert.True(HostProcess.shows(output, "label", "Linen"), output);
			}
		}

		[Fact]
		public void ASaveTakenWhileAFireBurnsInATentLoadsAndPlaysOn()
		{
			using (HostProcess host = new HostProcess())
			{
				// The tent built ahead, saved with its fire lit (45 s left).
				host.run(StartGame.Concat(steps("key Space")).Concat(PlaceTent).Concat(steps("click 931 718")).Concat(letThemWorkUntil("Room for 4 people")).Concat(steps("key F9", "wait 30")).ToArray());
				string fire = "(<entity_type value=\"tent\"/>(?:(?!</structure>).)*?<fire_timer value=\")([^\"]*)\"";
				host.run(continueEdited(host, latestSave(host), fire, "${1}45\"").Concat(steps("wait 100", "key F9", "wait 30")).ToArray());

				// The game went on: the fire burns down (or a settler lit it anew).
				float timer = float.Parse(Regex.Match(latestSave(host), fire, RegexOptions.Singleline).Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
				Assert.True(timer > 0 && timer != 45, timer.ToString());
			}
		}
	}
}
