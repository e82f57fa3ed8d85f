using System.Collections.Generic;
using System.Linq;
using SoldaVo.TidyTileMapper.Utilities;
using SoldaVo.TidyTileMapper.Utilities.Pathing;
using UnityEngine;
using Xunit;

public class LibraryRulesTests
{
	class Grid : IPathMap
	{
		public string[] rows;
		public int GetMapWidth() { return rows[0].Length; }
		public int GetMapHeight() { return rows.Length; }
		public bool IsWalkable(int x, int y, int z, int entityType) { return rows[y][x] != '#'; }
	}

	[Fact]
	public void Pathfinding_TakesShortestCardinalPathAroundWall_NullWhenWalledOff()
	{
		// A wall at x = 2 open only at y = 4: from (0,0) to (4,0) the shortest way is 12 steps.
		Grid map = new Grid { rows = new[] { "..#..", "..#..", "..#..", "..#..", "....." } };
		List<PathNode> path = Pathfinding.GetPath(0, 0, 4, 0, map, 0, false, false, 0, 0);
		Assert.NotNull(path);
		Assert.Equal(11, path.Count);
		var cells = new List<PathNode> { new PathNode(0, 0) };
		cells.AddRange(path);
		cells.Add(new PathNode(4, 0));
		for (int i = 1; i < cells.Count; i++)
		{
			Assert.Equal(1, System.Math.Abs(cells[i].x - cells[i - 1].x) + System.Math.Abs(cells[i].y - cells[i - 1].y));
			Assert.True(map.IsWalkable(cells[i].x, cells[i].y, 0, 0));
		}
		Assert.DoesNotContain(path, n => (n.x == 0 && n.y == 0) || (n.x == 4 && n.y == 0));

		map.rows[4] = "..#..";
		Assert.Null(Pathfinding.GetPath(0, 0, 4, 0, map, 0, false, false, 0, 0));
	}

	[Fact]
	public void MapUtilities_WrapRadiusFalloffPowerOfTwoAndCardinalSteps()
	{
		for (int n = -25; n <= 25; n++)
		{
			Assert.Equal(((n % 10) + 10) % 10, MapUtilities.WrapNumber(n, 10));
		}

		Vector3 centre = new Vector3(5, 5, 0);
		float diff, last = 2f;
		for (int d = 0; d <= 3; d++)
		{
			Assert.True(MapUtilities.IsWithinRadius(centre, new Vector3(5 + d, 5, 0), 3, out diff));
			Assert.True(diff < last);
			last = diff;
		}
		MapUtilities.IsWithinRadius(centre, centre, 3, out diff);
		Assert.Equal(1f, diff, 4);
		MapUtilities.IsWithinRadius(centre, new Vector3(5, 2, 0), 3, out diff);
		Assert.Equal(0f, diff, 4);
		Assert.False(MapUtilities.IsWithinRadius(centre, new Vector3(7, 2, 0), 3, out diff));
		Assert.False(MapUtilities.IsWithinRadius(centre, new Vector3(9, 5, 0), 3, out diff));

		Assert.Equal(1, MapUtilities.GetNearestPowerOfTwo(1));
		Assert.Equal(16, MapUtilities.GetNearestPowerOfTwo(16));
		Assert.Equal(32, MapUtilities.GetNearestPowerOfTwo(17));
		Assert.Equal(32, MapUtilities.GetNearestPowerOfTwo(21));

		Assert.Equal(new Vector2(1, 0), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(3, 2)));
		Assert.Equal(new Vector2(-1, 0), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(-4, 3)));
		Assert.Equal(new Vector2(0, 1), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(3, 7)));
		Assert.Equal(new Vector2(0, -1), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(2, 1)));
	}

	[Fact]
	public void ColorStrings_RoundTripExactlyThroughSaveStrings()
	{
		System.Random random = new System.Random(5);
		var colors = new List<Color> { new Color(0.1f, 1f / 3f, 0.9999999f, 1f), new Color(0, 0, 0, 0), Color.white };
		for (int i = 0; i < 20; i++)
		{
			colors.Add(new Color((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble()));
		}
		foreach (Color c in colors)
		{
			string s = ColorUtilities.ColorToString(c);
			Assert.True(s.IndexOfAny(new[] { '|', '^', '~', ',' }) < 0, s);
			Assert.Equal(c, ColorUtilities.StringToColor(s));

			WorldNode node = new WorldNode(3, 4);
			node.InitializeNode(c, 5, 2, true);
			WorldNode loaded = new WorldNode(3, 4, node.ToSaveString());
			Assert.Equal(c, loaded.color);
			Assert.Equal(5, loaded.boundObjectIndex);
			Assert.Equal(2, loaded.buriedObject);
		}

		// As TileBoundObject writes its colours: each followed by '|', then '~' and the name IDs.
		string save = string.Concat(colors.Select(c => ColorUtilities.ColorToString(c) + "|")) + "~1|2^payload";
		string[] header = save.Split('^');
		Assert.Equal(2, header.Length);
		string[] parts = header[0].Split('~');
		Assert.Equal(2, parts.Length);
		Assert.Equal(colors, parts[0].Split('|').Where(p => p != "").Select(ColorUtilities.StringToColor));

		Assert.Equal(new WorldNode(0, 0).color, new WorldNode(0, 0, "").color);
		Assert.Equal(5, new WorldNode(0, 0, "|5||").boundObjectIndex);
	}

	[Fact]
	public void GreyscaleTests_FollowPlayerFadeFireAndScenery()
	{
		// PlayerObject fades startColor toward white by count / movementPerColor (10 here).
		Color start = new Color(1f, 0.2f, 0f);
		for (int count = 1; count < 10; count++)
		{
			Color faded = Color.Lerp(start, Color.white, count / 10f);
			Assert.False(ColorUtilities.IsGreyscale(faded));
			Assert.Equal(count >= 9, ColorUtilities.IsApproximatelyGreyscale(faded));
		}
		Assert.True(ColorUtilities.IsGreyscale(new Color(0.6f, 0.6f, 0.6f)));
		Assert.True(ColorUtilities.IsApproximatelyGreyscale(Color.white));

		// Fire leaves dark grey (0.075 to 0.15): grey, so it is not filled again, but not black.
		Color ash = new Color(0.075f, 0.075f, 0.075f);
		Assert.True(ColorUtilities.IsGreyscale(ash));
		Assert.False(ColorUtilities.IsBlack(ash));
		Assert.True(ColorUtilities.IsBlack(Color.black));

		// GameMap.CanPlaceSceneryAt: strong colour (threshold 0.4) or black.
		Assert.True(ColorUtilities.IsStrong(start, 0.4f));
		Assert.False(ColorUtilities.IsStrong(Color.Lerp(start, Color.white, 0.7f), 0.4f));
		Assert.False(ColorUtilities.IsStrong(ash, 0.4f));
	}

	[Fact]
	public void ColorTracker_DominantIsMostPainted_ResetForgets()
	{
		ColorTracker.Reset();
		Color blue = new Color(0.1f, 0.2f, 0.9f);
		ColorTracker.TrackColor(blue);
		ColorTracker.TrackColor(blue);
		for (int i = 0; i < 3; i++)
		{
			ColorTracker.TrackColor(new Color(0.9f, 0.1f * i, 0.1f));
			ColorTracker.TrackColor(Color.grey);
		}
		Color dominant = ColorTracker.GetDominantColor();
		Assert.True(dominant.r > 0.8f && dominant.b < 0.2f, dominant.ToString());

		ColorTracker.Reset();
		ColorTracker.TrackColor(blue);
		Assert.Equal(blue, ColorTracker.GetDominantColor());
		ColorTracker.Reset();
	}

	[Fact]
	public void AssetPool_ReusesDestroyedCopies_ClearPoolsDestroysThem()
	{
		EngineHost.Reset();
		GameObject prefab = new GameObject("prefab");
		GameObject other = new GameObject("other");
		EngineHost.MakePrefab(prefab);
		EngineHost.MakePrefab(other);
		AssetPool.EnablePooling();

		GameObject copy = AssetPool.Instantiate(prefab);
		AssetPool.Destroy(copy);
		Assert.False(copy.activeSelf);
		GameObject otherCopy = AssetPool.Instantiate(other);
		Assert.NotSame(copy, otherCopy);
		GameObject again = AssetPool.Instantiate(prefab);
		Assert.Same(copy, again);
		Assert.True(again.activeSelf);
		Assert.NotSame(copy, AssetPool.Instantiate(prefab));

		AssetPool.Destroy(copy);
		AssetPool.ClearPools();
		Assert.True(copy == null);
		Assert.NotSame(copy, AssetPool.Instantiate(prefab));
		AssetPool.ClearPools();
		EngineHost.Reset();
	}

	[Fact]
	public void HSBColor_RoundTripsAndKeepsLyreHue()
	{
		foreach (Color c in new[] { new Color(0.9f, 0.2f, 0.1f, 1f), new Color(0.1f, 0.7f, 0.6f, 0.5f), new Color(0.3f, 0.2f, 0.8f, 1f) })
		{
			HSBColor hsb = HSBColor.FromColor(c);
			Color back = hsb.ToColor();
			Assert.True(ColorUtilities.ApproximatelyEqual(c, back, 0.0001f) && back.a == c.a, back.ToString());

			// SequentialInput keeps the hue and sets saturation and brightness.
			hsb.s = 0.5f;
			hsb.b = 0.7f;
			HSBColor result = HSBColor.FromColor(hsb.ToColor());
			Assert.Equal(HSBColor.FromColor(c).h, result.h, 4);
			Assert.Equal(0.5f, result.s, 4);
			Assert.Equal(0.7f, result.b, 4);
		}
	}

	[Fact]
	public void TangentSolver_GroundQuadTangentAlongU()
	{
		// Laid out as GameMap's ground: flat in x/z, u along x, v along z.
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(0, 0, 0), new Vector3(1, 0, 0) };
		mesh.uv = new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 0) };
		mesh.triangles = new[] { 0, 1, 3, 0, 3, 2 };
		mesh.RecalculateNormals();
		TangentSolver.calculateMeshTangents(mesh);
		foreach (Vector4 t in mesh.tangents)
		{
			Assert.True(t.x > 0.999f && System.Math.Abs(t.y) < 0.001f && System.Math.Abs(t.z) < 0.001f && System.Math.Abs(t.w) == 1f, t.ToString());
		}
		Assert.Equal(4, mesh.tangents.Length);
	}
}
