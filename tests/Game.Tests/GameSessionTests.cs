using System;
using System.Collections.Generic;
using System.IO;
using DawnOfMan;
using Host;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The game's own rules for ending a game and saving it, in the valley played by the host's
	// frame loop in this process, where the game's managers can be reached.
	[Collection("Game session")]
	public class GameSessionTests
	{
		internal static readonly StringWriter mOutput = new StringWriter();
		internal static readonly Lazy<Player> mProgram = new Lazy<Player>(() => new Player(mOutput));

		private static Player play()
		{
			GameFlowTests.toTheTitle();
			Player player = mProgram.Value;
			foreach (string command in new[] { "wait 1", "click New game", "click No", "click The Valley", "click Start", "until Press any key to continue", "key Space", "wait 2" })
				player.execute(command);
			Assert.NotNull(MessageLog.CurrentInstance);
			mOutput.GetStringBuilder().Clear();
			return player;
		}

		private static string show(Player player)
		{
			mOutput.GetStringBuilder().Clear();
			player.execute("show");
			return mOutput.ToString();
		}

		[Fact]
		public void WithNoAdultLeftTheGameIsOverAndGoesBackToTheTitle()
		{
			Player player = play();
			// The valley's two children are left: they can't keep a settlement.
			List<Human> humans = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans();
			foreach (Human human in humans.ToArray())
			{
				if (human.getAge() != Age.Young)
					human.triggerDeath(DeathType.Starvation);
			}

			// The settlement's rules are checked on its tick, every 64 frames.
			player.execute("wait 70");
			Assert.True(HostProcess.shows(show(player), "label", "Game over"));
			Assert.True(TimeManager.CurrentInstance.isRealPaused());

			player.execute("click OK");
			player.execute("wait 2");
			Assert.Equal("GameStateTitle", Singleton<GameManager>.Instance.getCurrentGameStateId());
		}

		[Fact]
		public void ACropDiseaseCanFallOnEachCultivableCrop()
		{
			play();
			// An outbreak a second after the last, on a herd or a crop at even odds; a crop stays
			// sick for 4800 s, and no outbreak comes meanwhile.
			DiseaseManager disease = DiseaseManager.CurrentInstance;
			disease.setDiseaseParameters(1, 0, 0);
			SortedSet<string> sick = new SortedSet<string>();
			for (int i = 0; i < 300; i++)
			{
				disease.tick(2);
				if (disease.getDiseasedCropIndex() != -1)
					sick.Add(TerrainManager.CurrentInstance.getTreePrototype(disease.getDiseasedCropIndex()).Name);
				disease.tick(4800);
			}
			Assert.Equal(new[] { "Flax", "Lentil", "Wheat" }, sick);
		}

		[Fact]
		public void TheAutosaveComesAfterFifteenMinutesThatNoMenuHasPaused()
		{
			Player player = play();
			// The autosave clock runs on from earlier games in this process: an autosave starts it
			// from zero. Autosaves take turns in their slots.
			Singleton<SavegameManager>.Instance.tick(15 * 60 + 1);
			player.execute("wait 5");
			foreach (string file in Directory.GetFiles(GameUtil.getSavesFolder(), "auto*.sav"))
				File.Delete(file);

			// A menu pauses in real time: its minutes don't count.
			TimeManager.CurrentInstance.realPause();
			Singleton<SavegameManager>.Instance.tick(15 * 60 + 1);
			player.execute("wait 5");
			Assert.Empty(Directory.GetFiles(GameUtil.getSavesFolder(), "auto*.sav"));

			TimeManager.CurrentInstance.unpause();
			Singleton<SavegameManager>.Instance.tick(15 * 60 - 1);
			player.execute("wait 5");
			Assert.Empty(Directory.GetFiles(GameUtil.getSavesFolder(), "auto*.sav"));
			Singleton<SavegameManager>.Instance.tick(2);
			player.execute("wait 5");
			Assert.NotEmpty(Directory.GetFiles(GameUtil.getSavesFolder(), "auto*.sav"));
		}
	}
}
