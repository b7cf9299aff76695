/*
 * The constructor builds a fresh grid for each test, since xUnit makes a new instance per test.
 * Each test then deactivates or flags nodes and asks findPath for a route from (0,2) to (4,2)
 * along the middle row. findPath gives each search a new NavigationGraph and calls update until
 * the search finishes. The last test builds its graph from colliders instead of this grid.
 */
using System.Linq;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A* through a NavigationGraph: a flat 5x5 grid of nodes one unit apart, linked to their eight
	// neighbours as the graph links them.
	public class MeldeMexAStarTests
	{
		private readonly NavigationNode[,] mNodes = new NavigationNode[5, 5];

		public MeldeMexAStarTests()
		{
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					mNodes[i, j] = new NavigationNode(new Vector3(i, 0, j), NodeFlags.None);
				}
			}

			// Each node links only to its right, upper, upper-right and upper-left neighbours, so
			// every pair of the eight-way neighbours is linked exactly once.
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					if (i < 4) NavigationGraph.linkNodes(mNodes[i, j], mNodes[i + 1, j]);
					if (j < 4) NavigationGraph.linkNodes(mNodes[i, j], mNodes[i, j + 1]);
					if (i < 4 && j < 4) NavigationGraph.linkNodes(mNodes[i, j], mNodes[i + 1, j + 1]);
					if (i > 0 && j < 4) NavigationGraph.linkNodes(mNodes[i, j], mNodes[i - 1, j + 1]);
				}
			}
		}

		private NavigationPath findPath(PathingFlags flags)
		{
			NavigationGraph graph = new NavigationGraph();
			NavigationNode start = mNodes[0, 2];
			NavigationNode end = mNodes[4, 2];
			NavigationPath path = graph.calculatePath("test", start.getPosition(), start, end.getPosition(), end, flags);
			// The search does not run inside calculatePath; only the update calls below move it
			// forward.
			Assert.False(path.isComputed());
			while (!path.isComputed())
			{
				graph.update();
			}
			return path;
		}

		private void blockColumn(int i)
		{
			for (int j = 0; j < 5; j++)
			{
				mNodes[i, j].setActive(false);
			}
		}

		[Fact]
		public void FindsTheShortestWayAcrossOpenGround()
		{
			NavigationPath path = findPath(PathingFlags.None);

			// The start node is left out and the end node gives way to the target position.
			Assert.Equal(NavigationPath.Status.Full, path.getStatus());
			Assert.Equal(new[] { mNodes[1, 2], mNodes[2, 2], mNodes[3, 2] }, path.getNodes());
		}

		[Fact]
		public void GoesAroundInactiveNodesAndThroughWaterUnlessSwimmingIsRuledOut()
		{
			// With only the middle node inactive, the path goes round it through a diagonal
			// neighbour.
			mNodes[2, 2].setActive(false);
			Assert.Equal(NavigationPath.Status.Full, findPath(PathingFlags.None).getStatus());
			Assert.DoesNotContain(mNodes[2, 2], findPath(PathingFlags.None).getNodes());

			// Every route from column 0 to column 4 crosses column 2, so once all of that column
			// is water, NoSwimming can reach only partway.
			for (int j = 0; j < 5; j++)
			{
				mNodes[2, j].setActive(true);
				mNodes[2, j].addFlags(NodeFlags.Water);
			}
			Assert.Equal(NavigationPath.Status.Full, findPath(PathingFlags.None).getStatus());
			Assert.Equal(NavigationPath.Status.Partial, findPath(PathingFlags.NoSwimming).getStatus());
		}

		[Fact]
		public void FindsNoWayThroughABlockedColumn()
		{
			blockColumn(2);
			NavigationPath path = findPath(PathingFlags.None);

			Assert.Equal(NavigationPath.Status.Partial, path.getStatus());
			// Column 2 is the wall, so a partial path ends on the start's side of it.
			Assert.All(path.getNodes(), node => Assert.True(node.getPosition().x < 2));
			// Unblock mode may cross inactive nodes.
			Assert.Equal(NavigationPath.Status.Full, findPath(PathingFlags.UnblockMode).getStatus());
		}

		[Fact]
		public void IsBlockedWhenNoNeighbourCanBeEntered()
		{
			// Start (0,2) keeps only its column-0 neighbours (0,1) and (0,3) outside the blocked
			// columns; switching those off leaves nothing to enter.
			blockColumn(1);
			blockColumn(2);
			NavigationNode start = mNodes[0, 2];
			foreach (NavigationNode node in start.getLinks().Where(node => node.getPosition().x == 0))
			{
				node.setActive(false);
			}

			NavigationPath path = findPath(PathingFlags.None);

			Assert.Equal(NavigationPath.Status.Blocked, path.getStatus());
			Assert.False(path.anyNodes());
		}

		[Fact]
		public void AGraphOverFlatGroundWiderThanItIsDeepHasEveryNodeLinkedAndAccessible()
		{
			// A box 100 wide and deep centred at y = -0.5 has its top at y = 0, on layer 29, the
			// same number passed to init.
			GameObject ground = new GameObject("ground");
			ground.layer = 29;
			ground.transform.position = new Vector3(0, -0.5f, 0);
			ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
			NavigationGraph graph = new NavigationGraph();
			graph.init(Vector2.zero, new Vector2(6, 3), 1, 29, 30, position => false);
			// Loading is spread over calls, like path searches.
			while (!graph.isLoaded())
			{
				graph.updateLoad();
			}
			graph.deleteInnaccesible(Vector3.zero);
			Object.Destroy(ground);
			Object.ProcessDestroyed();

			// Node (5,2) is the far corner of the 6-by-3 grid, so both its count and its link to
			// (4,2) show the wider axis was filled to its end.
			Assert.Equal(3, graph.getNodeCountY());
			Assert.Contains(graph.getNode(4, 2), graph.getNode(5, 2).getLinks());
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					Assert.True(graph.getNode(i, j).isActive());
				}
			}
		}
	}
}
