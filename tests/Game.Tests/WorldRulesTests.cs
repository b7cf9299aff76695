/*
 * A class fixture starts the River Bend free play once by sending the shared player's menu
 * commands, and returns to the title when the class is done. WorldRulesTests is in the "Game
 * session" collection and gets that player through the fixture. Its tests then call the running
 * game's managers directly: placement checks, box selection with the filter keys, navigation
 * reachability, storing carried items and reserving recipe inputs. Each test begins with play().
 * Tests that create entities destroy them again and wait a few frames.
 */
using System;
using System.Collections.Generic;
using DawnOfMan;
using Host;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The free play's river location, played by the host's frame loop in this process (the program
	// shared with GameSessionTests), loaded once for the rules tests and left for the title after
	// them, so that no later test finds its managers.
	public sealed class RiverBendGame : IDisposable
	{
		public readonly Player Player = GameSessionTests.mProgram.Value;

		public RiverBendGame()
		{
			// Going to the title first lets the menu clicks start from the same screen, whatever
			// the previous test left open.
			GameFlowTests.toTheTitle();
			foreach (string command in new[] { "wait 1", "click New game", "click No", "click The Valley", "click River Bend", "click Start",
				"until Press any key to continue", "key Space", "wait 20" })
				Player.execute(command);
			// A non-null message log shows that the session's managers exist once the location has
			// loaded.
			Assert.NotNull(MessageLog.CurrentInstance);
		}

		public void Dispose()
		{
			GameFlowTests.toTheTitle();
		}
	}

	// The rules the world's jobs rest on, where the game's managers can be reached.
	[Collection("Game session")]
	public class WorldRulesTests : IClassFixture<RiverBendGame>
	{
		private readonly Player mPlayer;

		public WorldRulesTests(RiverBendGame game)
		{
			mPlayer = game.Player;
		}

		private Player play() => mPlayer;

		// The ground under a screen point (1920x1080, origin top left), as the camera starts.
		private static Vector3 ground(float x, float y)
		{
			// Unity screen coordinates start at the bottom left, so y is flipped: y 700 becomes
			// 380. The ray reaches 200 units and hits only the terrain layer, so a point over the
			// sky or beyond that range fails the assert.
			Ray ray = GameCamera.CurrentInstance.getCameraComponent().ScreenPointToRay(new Vector3(x, 1080 - y, 0));
			RaycastHit hit;
			Assert.True(Physics.Raycast(ray, out hit, 200f, TerrainConstants.TerrainLayerMask));
			return hit.point;
		}

		[Fact]
		public void ABuildingOrAFieldCanBePlacedOnlyOnFreeDryGround()
		{
			play();
			EntityManager entityManager = EntityManager.CurrentInstance;
			PlacedBuildable tent = new PlacedBuildable(EntityTypeManager.CurrentInstance.findById<StructureType>("tent"));
			Vector3 free = ground(960, 700), river = ground(1615, 650);
			// The first structure stands on its own spot, which is occupied ground to test
			// against.
			Vector3 storage = entityManager.getFirstEntity<Structure>().getPosition();

			// The same ghost is moved to each point in turn, and isValid is read after each move.
			tent.updatePosition(free);
			Assert.True(tent.isValid());
			tent.updatePosition(river);
			Assert.False(tent.isValid());
			tent.updatePosition(storage);
			Assert.False(tent.isValid());
			tent.destroy();

			Assert.True(entityManager.isValidPlantLocation(free, 4));
			Assert.False(entityManager.isValidPlantLocation(storage, 4));
		}

		[Fact]
		public void ABoxTakesOnlyTheSettlersAndTheHunterAndFighterKeysNarrowIt()
		{
			Player player = play();
			Selection selection = Selection.CurrentInstance;
			// The settlers, and a log on the ground among them.
			Resource log = EntityManager.CurrentInstance.createEntityOnFloor<Resource>("log", new EntityParameters(ground(700, 700), default(Quaternion), Team.Player));
			// These are the box's corners with y flipped as in ground(): screen y 480 and 1000
			// become 600 and 80. The Rect below, 250..850 by 80..600, is the same box.
			Vector3 down = new Vector3(250, 1080 - 480), up = new Vector3(850, 1080 - 1000);
			// This confirms that the log lies inside the box, so finding only residents after the
			// drag shows that the log was left out.
			Assert.Contains(log, EntityManager.CurrentInstance.selectionCast(new Rect(250, 80, 600, 520), 250f));

			selection.onSelectionDrag(down, up);
			int settlers = selection.getCount();
			Assert.True(settlers >= 4);
			for (int i = 0; i < settlers; i++)
				Assert.IsAssignableFrom<Resident>(selection.getEntity(i));

			foreach (KeyValuePair<KeyCode, ResourceAttribute> filter in new Dictionary<KeyCode, ResourceAttribute> {
				{ KeyCode.H, ResourceAttribute.Hunting }, { KeyCode.I, ResourceAttribute.Fighting } })
			{
				player.execute("wait 10");
				// The key is held only for the drag, so the filter applies to this one selection.
				// InRange 1..settlers-1 requires the filter to keep some settlers and drop at
				// least one.
				Input.SetKey(filter.Key, true);
				selection.onSelectionDrag(down, up);
				Input.SetKey(filter.Key, false);
				Assert.InRange(selection.getCount(), 1, settlers - 1);
				for (int i = 0; i < selection.getCount(); i++)
					Assert.True(((Resident)selection.getEntity(i)).hasTool(filter.Value));
			}
			selection.clear();
			EntityManager.CurrentInstance.destroyPhysicalEntity(log);
			player.execute("wait 2");
		}

		[Fact]
		public void TheGroundThatTheStartLocationCannotReachIsLeftOutOfTheNavigation()
		{
			// River Bend has a ravine by the graph's edge that nothing links to the rest: a trader
			// sent from there never arrived.
			play();
			NavigationGraph graph = EntityManager.CurrentInstance.getNavigationGraph();
			NavigationNode start = graph.findNearestActiveNode(SettlementManager.CurrentInstance.getStartLocation());
			// A breadth-first search from the start node follows links only into active nodes, and
			// the set stops any node from being queued twice.
			HashSet<NavigationNode> reached = new HashSet<NavigationNode> { start };
			Queue<NavigationNode> open = new Queue<NavigationNode>(reached);
			while (open.Count > 0)
				foreach (NavigationNode node in open.Dequeue().getLinks())
					if (node.isActive() && reached.Add(node))
						open.Enqueue(node);
			int active = 0;
			// Every active node in the grid is counted, and empty cells are skipped. Equality with
			// the reached count means no active node lies outside the start's region.
			for (int i = 0; i < graph.getNodeCountX(); i++)
				for (int j = 0; j < graph.getNodeCountY(); j++)
					if (graph.getNode(i, j) != null && graph.getNode(i, j).isActive())
						active++;
			Assert.Equal(active, reached.Count);
		}

		[Fact]
		public void ASettlerStoresAllThatHeCarriesInOneGo()
		{
			play();
			EntityManager entityManager = EntityManager.CurrentInstance;
			Resident settler = entityManager.getFirstEntity<Resident>();
			Structure storage = entityManager.getFirstEntity<Structure>();
			ResourceType sticks = EntityTypeManager.CurrentInstance.findById<ResourceType>("sticks");
			// The stock before the test is the baseline, so sticks already stored do not matter.
			int stored = storage.getContainedAmount(sticks);
			for (int i = 0; i < 4; i++)
				Assert.True(settler.storeItem(entityManager.createEntityOnFloor<Resource>(sticks, new EntityParameters(settler.getPosition(), default(Quaternion), Team.Player)), SlotType.Resource));

			// One call must empty the settler: the settler is left with 0 sticks and the storage
			// gains all 4.
			settler.storeAllResources(storage, SlotType.Resource);
			Assert.Equal(0, settler.getContainedAmount(sticks));
			Assert.Equal(stored + 4, storage.getContainedAmount(sticks));
		}

		[Fact]
		public void ARecipeIsReadyOnlyWithAllItsInputsAndReservesThem()
		{
			Player player = play();
			EntityManager entityManager = EntityManager.CurrentInstance;
			Recipe recipe = EntityTypeManager.CurrentInstance.findById<Recipe>("recipe_skins_outfit");
			ResourceType skin = EntityTypeManager.CurrentInstance.findById<ResourceType>("raw_skin");
			Assert.Equal(2, recipe.getInputs().getAmount(skin));

			// A workshop far enough from the settlers that nobody brings it anything meanwhile.
			Vector3 position = ground(1100, 600);
			Structure outfitter = entityManager.createEntityOnFloor<Structure>("outfitter", new EntityParameters(position, default(Quaternion), Team.Player));
			Assert.True(outfitter.isBuilt());
			outfitter.storeItem(entityManager.createEntityOnFloor<Resource>(skin, new EntityParameters(position, default(Quaternion), Team.Player)));
			outfitter.craft(recipe);
			outfitter.craft(recipe);
			player.execute("wait 70");
			// One skin is half of the 2 an order needs, so neither order can reserve it, and the
			// locked count stays 0 after 70 frames.
			Assert.Equal(0, outfitter.getContainedAmountWithLockedState(skin, true));

			// The second skin readies one of the two orders; its skins are not counted again.
			outfitter.storeItem(entityManager.createEntityOnFloor<Resource>(skin, new EntityParameters(position, default(Quaternion), Team.Player)));
			player.execute("wait 70");
			// With 2 skins one order is ready: both skins are locked and none is left unlocked.
			Assert.Equal(2, outfitter.getContainedAmountWithLockedState(skin, true));
			Assert.Equal(0, outfitter.getContainedAmountWithLockedState(skin, false));
			// The workshop is removed and a couple of frames pass, so the next test does not find
			// it.
			entityManager.destroyPhysicalEntity(outfitter);
			player.execute("wait 2");
		}
	}
}
