using System;
using System.Collections.Generic;
using System.IO;
using Play;
using SoldaVo.TidyTileMapper.Utilities.Pathing;
using UnityEngine;

/// <summary>
/// One run of the game through the host's scene and loop (examples/Play), on a save folder of its
/// own; Resume starts the next run on the same save.
/// </summary>
public sealed class TestGame
{
	public readonly string folder;
	public readonly Host host;

	public TestGame() : this(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")))
	{
	}

	TestGame(string folder)
	{
		this.folder = folder;
		host = new Host(folder);
	}

	public TestGame Resume()
	{
		return new TestGame(folder);
	}

	/// <summary>Runs input commands, one a line, as examples/Play reads them.</summary>
	public TestGame Run(params string[] commands)
	{
		foreach (string command in commands)
		{
			host.Command(command);
		}
		return this;
	}

	public string Show()
	{
		return host.Show();
	}

	/// <summary>From a fresh save: storage, the title, a tap, and the skip button ends the opening.</summary>
	public TestGame StartPlaying()
	{
		return Run("frames 1", "click 640 360", "click 100 650", "frames 1");
	}

	/// <summary>One step (or a bump where the way is blocked) in a cardinal direction.</summary>
	public TestGame Step(int dx, int dy)
	{
		return Run(dx != 0 ? "axis Horizontal " + dx + " 0.26" : "axis Vertical " + dy + " 0.26", "frames 1");
	}

	/// <summary>
	/// Walks toward a world tile, a step at a time along the game's own A* path over the board to
	/// the goal (or to the board's edge toward it); stops next to it, or after maxSteps.
	/// </summary>
	public bool WalkTo(int x, int y, int maxSteps)
	{
		GameMap map = GameMap.GetInstance();
		for (int i = 0; i < maxSteps; i++)
		{
			int gx, gy;
			map.WorldToMapCoordinates(x, y, out gx, out gy);
			if (Math.Abs(gx - map.centre_x) + Math.Abs(gy - map.centre_y) <= 1)
			{
				return true;
			}
			gx = Math.Clamp(gx, 0, map.mapWidth - 1);
			gy = Math.Clamp(gy, 0, map.mapHeight - 1);
			List<PathNode> path = Pathfinding.GetPath(map.centre_x, map.centre_y, gx, gy, map, 0, false, false, 0, 0);
			int nx = path == null ? gx : path.Count > 0 ? path[0].x : gx;
			int ny = path == null ? gy : path.Count > 0 ? path[0].y : gy;
			int sx = Math.Sign(nx - map.centre_x), sy = Math.Sign(ny - map.centre_y);
			Step(sx, sx != 0 ? 0 : sy);
		}
		return false;
	}
}
