// Stand-in for part of the vendored tile-mapper library: A* search over an IPathMap.
using System.Collections.Generic;

namespace SoldaVo.TidyTileMapper.Utilities.Pathing
{
	public static class Pathfinding
	{
		/// <summary>
		/// Returns the cells between the start and the goal, neither included (empty when they touch),
		/// or null when the goal cannot be reached. Only the goal may be unwalkable, as it may be held
		/// by what the path leads to. z and entityType are handed to IsWalkable; diagonal steps are
		/// taken only with allowDiagonals, and past a blocked side cell only with cutCorners;
		/// maxIterations above 0 bounds the cells expanded.
		/// </summary>
		public static List<PathNode> GetPath(int x, int y, int goalX, int goalY, IPathMap map, int z, bool allowDiagonals, bool cutCorners, int entityType, int maxIterations)
		{
			int width = map.GetMapWidth();
			int height = map.GetMapHeight();
			PathNode goal = new PathNode(goalX, goalY);
			List<PathNode> open = new List<PathNode>();
			open.Add(new PathNode(x, y, goalX, goalY));
			// Cost of the best route found so far to each cell, keyed by x + y * width.
			Dictionary<int, float> cost = new Dictionary<int, float>();
			cost[x + y * width] = 0;
			HashSet<int> closed = new HashSet<int>();

			for (int iteration = 0; open.Count > 0 && (maxIterations <= 0 || iteration < maxIterations); iteration++)
			{
				PathNode current = open[0];
				foreach (PathNode node in open)
				{
					if (cost[node.x + node.y * width] + node.h < cost[current.x + current.y * width] + current.h)
					{
						current = node;
					}
				}

				if (current.Equals(goal))
				{
					List<PathNode> path = new List<PathNode>();
					for (PathNode node = current.cameFrom; node != null && node.cameFrom != null; node = node.cameFrom)
					{
						path.Insert(0, node);
					}
					return path;
				}

				open.Remove(current);
				closed.Add(current.x + current.y * width);

				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						int nx = current.x + dx;
						int ny = current.y + dy;
						bool diagonal = dx != 0 && dy != 0;
						if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= width || ny >= height || closed.Contains(nx + ny * width))
						{
							continue;
						}
						if (diagonal && (!allowDiagonals || (!cutCorners && (!map.IsWalkable(nx, current.y, z, entityType) || !map.IsWalkable(current.x, ny, z, entityType)))))
						{
							continue;
						}
						if (!(nx == goalX && ny == goalY) && !map.IsWalkable(nx, ny, z, entityType))
						{
							continue;
						}

						float g = cost[current.x + current.y * width] + current.GetDistance(current.x, current.y, nx, ny);
						float known;
						if (cost.TryGetValue(nx + ny * width, out known) && known <= g)
						{
							continue;
						}

						PathNode next = new PathNode(nx, ny, goalX, goalY);
						next.cameFrom = current;
						cost[nx + ny * width] = g;
						open.RemoveAll(next.Equals);
						open.Add(next);
					}
				}
			}

			return null;
		}
	}
}
