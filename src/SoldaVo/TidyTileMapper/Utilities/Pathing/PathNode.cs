/*
 * A grid node for path searches. It holds coordinates, a straight-line estimate h to a goal, and
 * the node it was reached from; equality and hashing use only the coordinates.
 */
using UnityEngine;

namespace SoldaVo.TidyTileMapper.Utilities.Pathing
{
	public class PathNode
	{
		public int x;
		public int y;
		public float h;
		public PathNode cameFrom;
		
		public PathNode()
		{
			
		}
		
		public PathNode(int x, int y)
		{
			this.x = x;
			this.y = y;
			h = 0;
		}
		
		public PathNode(int x, int y, int goal_x, int goal_y)
		{
			this.x = x;
			this.y = y;
			h = GetDistance(x, y, goal_x, goal_y);
		}
		
		public void SetDistance(int goal_x, int goal_y)
		{
			h = GetDistance(x, y, goal_x, goal_y);
		}
		
		public float GetDistance(int x, int y, int x2, int y2)
		{
			// Euclidean distance: from (0,0) to (3,4) it gives sqrt(9 + 16) = 5.
			double d = System.Math.Pow(x2 - x, 2) + System.Math.Pow(y2 - y, 2);
			return (float)System.Math.Sqrt(d);
		}
		
		public override string ToString()
		{
			return "Node: " + x + "," + y;
		}
		
		public bool Equals(PathNode p)
		{
			return p != null && p.x == x && p.y == y;
		}
		
		public override bool Equals(System.Object obj)
		{
			//Check for null and compare run-time types.
			if ((obj == null) || ! this.GetType().Equals(obj.GetType())) 
			{
				// For null or for objects of another type, this falls back to reference equality.
				return base.Equals(obj);
			} 
			else 
			{
				PathNode p = (PathNode) obj;
				if(p.x == x && p.y == y)
				{
					return true;
				}
				return false;
			}
		}
		
		public override int GetHashCode()
		{
			// Nodes that are equal by coordinates share a hash: (2,5) gives 67, and different
			// nodes such as (0,31) and (1,0) can also share one.
			return x * 31 + y;
		}
	}
}
