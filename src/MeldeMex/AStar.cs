using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// A* over the navigation nodes and their link costs. calculatePath queues a request and
	/// returns its path marked Processing; each update runs up to the given number of queued
	/// searches to the end. A path ends Full at the end node, Partial at the reachable node nearest
	/// to it, or Blocked when there is no usable start node or the search cannot leave it. The start
	/// node itself is not put in the path.
	/// </summary>
	public class AStar
	{
		/// <summary>
		/// FastMode scales the distance estimate, so the search heads for the target sooner at the
		/// risk of a longer path.
		/// </summary>
		private const float FastModeWeight = 2.0f;

		private class Request
		{
			public NavigationPath Path;
			public NavigationNode StartNode;
			public NavigationNode EndNode;
			public PathingFlags Flags;
		}

		private Queue<Request> mRequests = new Queue<Request>();
		private PriorityQueue<NavigationNode, float> mOpenList = new PriorityQueue<NavigationNode, float>();
		/// <summary>
		/// Shared by all instances, so a node's stamp from another graph's search is never current.
		/// </summary>
		private static int mExecutionId = 0;
		private int mSearchesPerUpdate = 1;

		/// <summary>
		/// A null start or end node is replaced by the active node nearest to its position. The id
		/// names the requester and is not used by the search.
		/// </summary>
		public NavigationPath calculatePath(string id, NavigationGraph graph,
		                                    Vector3 startPosition, NavigationNode startNode,
		                                    Vector3 endPosition, NavigationNode endNode,
		                                    PathingFlags flags, int searchesPerUpdate)
		{
			Request request = new Request();
			request.StartNode = startNode != null ? startNode : graph.findNearestActiveNode(startPosition);
			request.EndNode = endNode != null ? endNode : graph.findNearestActiveNode(endPosition);
			request.Flags = flags;
			request.Path = new NavigationPath(endPosition, request.EndNode, flags);
			request.Path.setStatus(NavigationPath.Status.Processing);

			mSearchesPerUpdate = searchesPerUpdate;
			mRequests.Enqueue(request);
			return request.Path;
		}

		public bool isBusy()
		{
			return mRequests.Count > 0;
		}

		public void update()
		{
			for (int i = 0; i < mSearchesPerUpdate && mRequests.Count > 0; i++)
			{
				search(mRequests.Dequeue());
			}
		}

		/// <summary>
		/// Inactive nodes are passable only in UnblockMode, deep water not with NoSwimming.
		/// </summary>
		private static bool canEnter(NavigationNode node, PathingFlags flags)
		{
			if (!node.isActive() && (flags & PathingFlags.UnblockMode) == 0)
			{
				return false;
			}

			return !(node.hasAnyFlag(NodeFlags.Water) && (flags & PathingFlags.NoSwimming) != 0);
		}

		private void search(Request request)
		{
			NavigationPath path = request.Path;
			NavigationNode start = request.StartNode;
			NavigationNode end = request.EndNode;

			if (start == null || end == null || (!start.isActive() && (request.Flags & PathingFlags.UnblockMode) == 0))
			{
				path.setStatus(NavigationPath.Status.Blocked);
				return;
			}

			float weight = (request.Flags & PathingFlags.FastMode) != 0 ? FastModeWeight : 1.0f;
			Vector3 target = end.getPosition();
			int executionId = ++mExecutionId;

			start.open(executionId);
			mOpenList.Enqueue(start, 0.0f);

			NavigationNode nearest = start;
			float nearestSqrDistance = (target - start.getPosition()).sqrMagnitude;
			int closedCount = 0;

			NavigationNode node;
			float priority;
			while (mOpenList.TryDequeue(out node, out priority))
			{
				// A node queued again with a lower cost leaves its older entry behind; skip it.
				if (node.isClosed(executionId))
				{
					continue;
				}

				node.close();
				closedCount++;

				if (node == end)
				{
					nearest = end;
					break;
				}

				float sqrDistance = (target - node.getPosition()).sqrMagnitude;
				if (sqrDistance < nearestSqrDistance)
				{
					nearest = node;
					nearestSqrDistance = sqrDistance;
				}

				NavigationNode[] links = node.getLinks();
				if (links == null)
				{
					continue;
				}

				float[] linkCosts = node.getLinkCosts();
				float cost = node.getAStarData().getCost();

				for (int i = 0; i < links.Length; i++)
				{
					NavigationNode other = links[i];

					if (other.isClosed(executionId) || !canEnter(other, request.Flags))
					{
						continue;
					}

					float otherCost = cost + linkCosts[i];

					if (other.isOpen(executionId))
					{
						if (otherCost >= other.getAStarData().getCost())
						{
							continue;
						}
					}
					else
					{
						other.open(executionId);
					}

					other.getAStarData().set(otherCost, node);
					mOpenList.Enqueue(other, otherCost + weight * (target - other.getPosition()).magnitude);
				}
			}

			mOpenList.Clear();

			NavigationPath.Status status = NavigationPath.Status.Partial;
			if (nearest == end)
			{
				status = NavigationPath.Status.Full;
			}
			else if (closedCount == 1)
			{
				status = NavigationPath.Status.Blocked;
			}

			for (NavigationNode pathNode = nearest; pathNode != start; pathNode = pathNode.getAStarData().getParent())
			{
				path.addNodeFront(pathNode);
			}

			path.init();
			path.setStatus(status);
		}
	}
}
