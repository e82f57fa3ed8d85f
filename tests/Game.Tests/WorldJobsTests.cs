using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using EntryType = WorldDictionary.EntryType;

/// <summary>
/// Jobs 2, 4, 6, 12 and 13 of the design (the world, walking, pickups, world features, save and
/// resume) and the world generator's rules, through the host's scene and loop.
/// </summary>
public class WorldJobsTests
{
	static GameMap Map { get { return GameMap.GetInstance(); } }
	static WorldMap World { get { return WorldMap.GetInstance(); } }
	static WorldDictionary Dictionary { get { return WorldDictionary.GetInstance(); } }
	static PlayerStatistics Stats { get { return PlayerStatistics.GetInstance(); } }
	static GameController.GamePhase Phase { get { return GameController.GetInstance().currentGamePhase; } }
	static PlayerObject Player { get { return GameController.GetInstance().player; } }
	static (int x, int y) EndPoint { get { return (World.worldWidth / 2, World.worldHeight / 2); } }

	static float Score(PickupType type)
	{
		return World.GetMappingForType(type).GetScore();
	}

	static float Completion()
	{
		return Score(PickupType.World_Color) / World.GetMappingForType(PickupType.World_Color).GetTotal();
	}

	static int IdOf(EntryType type)
	{
		return Dictionary.GetObjectIDsForType(type)[0];
	}

	static int IdOf<T>() where T : TileBoundObject
	{
		return Array.Find(Dictionary.objectList, entry => entry.tileObject is T).ID;
	}

	static int IdOf(PickupType type)
	{
		return Array.Find(Dictionary.objectList, entry => entry.tileObject is PickupObject && ((PickupObject)entry.tileObject).pickupType == type).ID;
	}

	static IEnumerable<(int x, int y, WorldNode node)> Nodes()
	{
		for (int x = 0; x < World.worldWidth; x++)
		{
			for (int y = 0; y < World.worldHeight; y++)
			{
				yield return (x, y, World.GetNodeAt(x, y));
			}
		}
	}

	/// <summary>Every board tile with its world point and bound object (or null).</summary>
	static IEnumerable<(int x, int y, GameTile tile, TileBoundObject tbo)> Board()
	{
		for (int i = 0; i < Map.mapWidth; i++)
		{
			for (int j = 0; j < Map.mapHeight; j++)
			{
				int x, y;
				Map.MapToWorldCoordinates(i, j, out x, out y);
				GameTile tile = Map.GetTileAt(i, j);
				yield return (x, y, tile, tile.HasBoundObject() ? tile.GetBoundObject() : null);
			}
		}
	}

	static GameTile TileAt(int x, int y)
	{
		int i, j;
		Map.WorldToMapCoordinates(x, y, out i, out j);
		return Map.GetTileAt(i, j);
	}

	/// <summary>The straight-line distance the short way round a wrapping world.</summary>
	static float Wrapped(int x1, int y1, int x2, int y2)
	{
		int w = World.worldWidth, h = World.worldHeight;
		int dx = Math.Abs(x1 - x2) % w, dy = Math.Abs(y1 - y2) % h;
		dx = Math.Min(dx, w - dx);
		dy = Math.Min(dy, h - dy);
		return (float)Math.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>Equal to within the ground texture's 8 bits a channel.</summary>
	static void AssertColor(Color expected, Color actual)
	{
		Assert.True(ColorUtilities.ApproximatelyEqual(expected, actual, 0.003f), expected + " != " + actual);
	}

	/// <summary>The world point of the board object nearest the player that matches.</summary>
	static (int x, int y) Nearest(Func<TileBoundObject, bool> match)
	{
		var found = Board().Where(b => b.tbo != null && b.tbo != Player && match(b.tbo)).ToList();
		Assert.NotEmpty(found);
		var nearest = found.OrderBy(b => Wrapped(b.x, b.y, Map.world_x, Map.world_y)).First();
		return (nearest.x, nearest.y);
	}

	/// <summary>The world node nearest the player that holds the object.</summary>
	static (int x, int y) NearestNode(int objectID)
	{
		var found = Nodes().Where(n => n.node.boundObjectIndex == objectID).OrderBy(n => Wrapped(n.x, n.y, Map.world_x, Map.world_y)).First();
		return (found.x, found.y);
	}

	/// <summary>Walks next to a world tile along the game's own paths and steps into it.</summary>
	static void WalkInto(TestGame game, (int x, int y) target, int maxSteps)
	{
		Assert.True(game.WalkTo(target.x, target.y, maxSteps), "could not reach " + target);
		Bump(game, target);
	}

	/// <summary>A direction from the player to a free tile, once creatures around make way.</summary>
	static (int x, int y) FreeSide(TestGame game)
	{
		(int, int)[] sides = { (1, 0), (-1, 0), (0, 1), (0, -1) };
		Func<(int x, int y), bool> free = s => !Map.GetTileAt(Map.centre_x + s.x, Map.centre_y + s.y).IsOccupied();
		Assert.True(Until(game, () => sides.Any(free), 5));
		return sides.First(free);
	}

	/// <summary>A step toward a world tile next to the player.</summary>
	static void Bump(TestGame game, (int x, int y) target)
	{
		int i, j;
		Map.WorldToMapCoordinates(target.x, target.y, out i, out j);
		game.Step(i - Map.centre_x, j - Map.centre_y);
	}

	/// <summary>Follows the nearest matching board object, a step at a time, and walks into it.</summary>
	static void Meet(TestGame game, Func<TileBoundObject, bool> match, int maxSteps)
	{
		for (int i = 0; i < maxSteps; i++)
		{
			(int x, int y) target = Nearest(match);
			if (game.WalkTo(target.x, target.y, 1))
			{
				Bump(game, target);
				return;
			}
		}
		Assert.Fail("did not meet it in " + maxSteps + " steps");
	}

	/// <summary>Runs the game a tenth of a second at a time until done, for at most the seconds given.</summary>
	static bool Until(TestGame game, Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f)
		{
			game.Run("seconds 0.1");
		}
		return done();
	}

	static bool Shows(TestGame game, string text)
	{
		return Until(game, () => game.Show().Contains(text), 6);
	}

	static void WaitForGame(TestGame game)
	{
		Assert.True(Until(game, () => Phase == GameController.GamePhase.Game, 6));
	}

	// ---- Job 2 ----

	[Fact]
	public void NewWorld_IsGeneratedAndSaved_BoardIsBuiltAroundThePlayerFromTheNodes()
	{
		new TestGame().Run("frames 1");
		Assert.Equal(GameController.GamePhase.Title, Phase);
		foreach (var n in Nodes())
		{
			Assert.Equal(n.node.ToSaveString(), PreviewLabs.PlayerPrefs.GetString(n.x + "_" + n.y));
		}
		Assert.Equal("0,0", PreviewLabs.PlayerPrefs.GetString("CS"));
		Assert.Equal((0, 0), (Map.world_x, Map.world_y));
		Assert.Same(Player, Map.GetTileAt(Map.centre_x, Map.centre_y).GetBoundObject());

		var kinds = new HashSet<Type>();
		foreach (var b in Board())
		{
			WorldNode node = World.GetNodeAt(b.x, b.y);
			Assert.Equal(World.groundColor, node.color);
			AssertColor(node.color, Map.GetGroundTexture().GetPixel(b.tile.x, b.tile.y));
			Assert.Equal(node.HasSpawnableObject(), b.tbo != null);
			if (b.tbo != null)
			{
				Assert.Equal(node.boundObjectIndex, b.tbo.objectID);
				kinds.Add(b.tbo.GetType());
			}
		}
		Assert.Contains(typeof(SceneryObject), kinds);
		Assert.True(kinds.Count >= 3, "only " + kinds.Count + " kinds of object on the board");
	}

	// ---- Job 4 ----

	[Fact]
	public void Walking_ScrollsAndWrapsTheBoard_PaintsAndScores_FadesThePlayer_CutsGrass_SurfacesPickups_SavesPosition()
	{
		TestGame game = new TestGame().StartPlaying();
		Color start = Player.GetObjectColor();
		// Buried pickups on open ground (a tree drops its own when jostled).
		var buried = Nodes().Where(n => n.node.HasBuriedObject() && !n.node.HasSpawnableObject()).Select(n => (n.x, n.y, id: n.node.buriedObject)).ToList();
		// Trees, the cube and the ancient star, which nothing on this walk moves.
		Func<int, bool> staysPut = id => Array.Exists(Dictionary.objectList, e => e.ID == id && (e.tileObject.GetType() == typeof(SceneryObject) || e.tileObject is AncientObject));
		var kept = Nodes().Where(n => staysPut(n.node.boundObjectIndex)).Select(n => (n.x, n.y, id: n.node.boundObjectIndex)).ToList();

		// Three steps right on the axis, to the start zone's edge; the walk clip plays over each step.
		game.Run("axis Horizontal 1 0.1");
		Assert.InRange(Player.animationTarget.animation["Walk"].normalizedTime, 0.25f, 0.55f);
		game.Run("axis Horizontal 1 0.68", "frames 1");
		Assert.Equal("3,0", PreviewLabs.PlayerPrefs.GetString("CS"));
		Assert.Equal(0, Stats.GetValue("LeaveHome"));
		AssertColor(Color.Lerp(start, Color.white, 0.3f), Player.GetObjectColor());
		float scored = Score(PickupType.World_Color);
		Assert.True(scored > 0, "repainting coloured ground scored nothing");
		int surfaced = 0;
		foreach (var b in buried.Where(b => !ColorUtilities.IsGreyscale(World.GetNodeAt(b.x, b.y).color)))
		{
			Assert.False(World.GetNodeAt(b.x, b.y).HasBuriedObject());
			Nearest(tbo => tbo is PickupObject && tbo.objectID == b.id);
			surfaced++;
		}
		Assert.True(surfaced > 0, "the paint reached no buried pickup");

		// A fourth with the mouse held right of the player leaves home.
		game.Run("mouse 1000 360 0.2", "frames 3");
		Assert.Equal("4,0", PreviewLabs.PlayerPrefs.GetString("CS"));
		Assert.Equal(4, Map.world_x);
		Assert.Equal(1, Stats.GetValue("LeaveHome"));
		Assert.True(Score(PickupType.World_Color) > scored);

		// Back over the painted way and across the seam. The first grass walked into is cut, and
		// regrows (within 6 s here) while the player stands on it.
		int w = World.worldWidth;
		Plant cut = null;
		for (int i = 0; i < 20 && !game.WalkTo(w - 2, 0, 1); i++)
		{
			if (cut == null && (cut = Map.GetTileAt(Map.centre_x, Map.centre_y).GetScenery(typeof(Plant)) as Plant) != null)
			{
				Assert.Contains(cut.plantTips, tip => !tip.IsComplete());
				Assert.True(Until(game, () => cut.plantTips.TrueForAll(tip => tip.IsComplete()), 7), "cut grass did not regrow");
			}
		}
		Assert.NotNull(cut);
		Assert.InRange(Map.world_x, w - 3, w - 1);
		Assert.Equal(Map.world_x + "," + Map.world_y, PreviewLabs.PlayerPrefs.GetString("CS"));
		AssertColor(Color.Lerp(start, Color.white, 0.9f), Player.GetObjectColor());
		Assert.True(TileAt(0, 0).x > Map.centre_x);
		foreach (var b in Board())
		{
			AssertColor(World.GetNodeAt(b.x, b.y).color, Map.GetGroundTexture().GetPixel(b.tile.x, b.tile.y));
		}
		Assert.Contains(Board(), b => !ColorUtilities.IsGreyscale(World.GetNodeAt(b.x, b.y).color));

		// The board scrolled over them, but the saved world still holds each where it stood.
		game.Run("pause");
		Assert.All(kept, k => Assert.Equal("" + k.id, PreviewLabs.PlayerPrefs.GetString(k.x + "_" + k.y).Split('|')[1]));
	}

	// ---- Job 6 ----

	[Fact]
	public void Pickups_ScoreAndCount_OrbRecoloursThePlayer_RelicsComeInSequence_CinematicsAndEffectsPlay()
	{
		TestGame game = new TestGame().StartPlaying();
		// A pickup drops on a free tile beside the player, as trees, diamonds and pedestals drop
		// theirs, and the player walks onto it.
		(int x, int y) side = (0, 0);
		Func<int, TileBoundObject> drop = id =>
		{
			side = FreeSide(game);
			return Map.SpawnPickupObject(id, Map.centre_x + side.x, Map.centre_y + side.y, false);
		};
		Action take = () => game.Step(side.x, side.y);

		drop(IdOf(PickupType.Star));
		take();
		Assert.Equal(1, Score(PickupType.Star));
		Assert.Equal(1, Stats.GetValue("StarsCollected"));
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType(typeof(AnimateAndDestroy)));
		game.Run("seconds 1");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(AnimateAndDestroy)));

		foreach (PickupType type in new[] { PickupType.Coin, PickupType.Note })
		{
			drop(IdOf(type));
			take();
			Assert.Equal(1, Score(type));
		}
		Assert.Equal(1, Stats.GetValue("CoinsCollected"));
		Assert.Equal(1, Stats.GetValue("NotesCollected"));

		Color orbColor = new Color(1f, 0.2f, 0.6f);
		drop(IdOf(PickupType.Color_Orb)).ColorObject(new Color[] { orbColor }, true, true);
		take();
		AssertColor(orbColor, Player.GetObjectColor());
		Assert.Equal(1, Stats.GetValue("ColorPickup"));
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType(typeof(DestroyParticle)));

		// The treasure scores only once its cinematic has played.
		drop(IdOf(PickupType.Treasure));
		take();
		Assert.Equal(GameController.GamePhase.Cinematic, Phase);
		Assert.True(Shows(game, "A treasure glitters in the grass."));
		Assert.Equal(0, Score(PickupType.Treasure));
		WaitForGame(game);
		Assert.Equal(1, Score(PickupType.Treasure));
		Assert.Equal(1, Stats.GetValue("TreasureFound"));

		// Each new relic takes the next model by the saved spawn count (a creature's paint may
		// have raised one already).
		RelicPickup prefab = (RelicPickup)Dictionary.GetEntryFor(IdOf(PickupType.Relic)).tileObject;
		for (int i = 1; i <= 2; i++)
		{
			int next = (int)Stats.GetValue("rSpawnCount");
			Assert.Equal(prefab.relics[next].name, ((RelicPickup)drop(IdOf(PickupType.Relic))).relicName);
			Assert.Equal(next + 1, Stats.GetValue("rSpawnCount"));
			take();
			Assert.True(Shows(game, "A relic of the old world."));
			WaitForGame(game);
			Assert.Equal(i, Score(PickupType.Relic));
			Assert.Equal(i, Stats.GetValue("RelicsFound"));
		}

		// Dropped twice on a free tile at the board's edge, the second goes to a free tile beside it.
		int y = Enumerable.Range(1, Map.mapHeight - 2).First(j => !Map.IsTileOccupied(0, j) && !Map.IsTileOccupied(1, j));
		Assert.NotNull(Map.SpawnPickupObject(IdOf(PickupType.Coin), 0, y));
		Assert.NotNull(Map.SpawnPickupObject(IdOf(PickupType.Coin), 0, y));
	}

	// ---- Job 12 ----

	[Fact]
	public void WorldFeatures_PedestalSinksToARelic_CubePlaysItsCinematic()
	{
		TestGame game = new TestGame().StartPlaying();
		(int x, int y) at = NearestNode(IdOf<PedestalNode>());
		WalkInto(game, at, 20);
		game.Run("seconds 1.5");
		Assert.IsType<RelicPickup>(TileAt(at.x, at.y).GetBoundObject());

		WalkInto(game, NearestNode(IdOf(EntryType.Ancient_Cube)), 30);
		Assert.Equal(GameController.GamePhase.Cinematic, Phase);
		Assert.True(Shows(game, "The ancient cube hums softly."));
	}

	[Fact]
	public void AncientStar_PastTheFinaleThreshold_FillsTheEndZoneWithStars_PlacesCubeAndStar_Reunites()
	{
		TestGame game = new TestGame().StartPlaying();
		AncientStar prefab = (AncientStar)Dictionary.GetEntryFor(IdOf(EntryType.Ancient_Star)).tileObject;
		(int x, int y) star = EndPoint;
		(int x, int y) cube = NearestNode(IdOf(EntryType.Ancient_Cube));

		// The nearest diamond, bumped through its phases, gives an orb in its colour.
		(int x, int y) at = NearestNode(IdOf<DiamondNode>());
		Assert.True(game.WalkTo(at.x, at.y, 20));
		DiamondNode diamond = (DiamondNode)TileAt(at.x, at.y).GetBoundObject();
		int last = diamond.prefab_Phases.Length - 1;
		for (int i = 0; i < 10 && diamond.currentPhase < last; i++)
		{
			Bump(game, at);
			game.Run("seconds 1");
		}
		Assert.Equal(last, diamond.currentPhase);
		(int x, int y) orb = Nearest(tbo => tbo is ColorPickup && Wrapped(tbo.world_x, tbo.world_y, at.x, at.y) < 2);
		AssertColor(diamond.diamondColor, TileAt(orb.x, orb.y).GetBoundObject().GetObjectColor());
		WalkInto(game, orb, 10);
		AssertColor(diamond.diamondColor, Player.GetObjectColor());

		// Paint back and forth with it until it fades: enough colour for the finale.
		(int x, int y) side = FreeSide(game);
		for (int i = 0; i < 20 && Player.CanColorGround(); i++, side = (-side.x, -side.y))
		{
			game.Step(side.x, side.y);
		}
		Assert.True(Completion() >= prefab.cinematicMappings[0].threshold, "painting did not reach the finale threshold");

		WalkInto(game, star, 40);
		Assert.True(Shows(game, "The star blazes and leaps into the sky!"));
		Assert.True(Until(game, () => Stats.GetValue("StarReunited") == 1, 10));
		Assert.Equal(IdOf(EntryType.Cube_And_Star), World.GetNodeAt(star.x, star.y).boundObjectIndex);
		Assert.NotEqual(IdOf(EntryType.Ancient_Cube), World.GetNodeAt(cube.x, cube.y).boundObjectIndex);
		int stars = Board().Count(b => b.tbo != null && b.tbo.objectID == prefab.starID && World.IsPointInEndZone(b.x, b.y));
		Assert.True(stars > 10, "only " + stars + " stars over the end zone");
		game.Run("seconds 1");
		Assert.Equal(GameController.GamePhase.GameOver, Phase);
	}

	[Fact]
	public void AncientStar_BelowTheFinaleThreshold_GivesTheHintAndStaysPut()
	{
		TestGame game = new TestGame().StartPlaying();
		int starID = IdOf(EntryType.Ancient_Star);
		(int x, int y) star = EndPoint;

		// Up the spawn's column, then along the end row: the player's paint fades out on the
		// straight way, so little is repainted.
		Assert.True(game.WalkTo(0, star.y, 30));
		Assert.Equal(0, Stats.GetValue("FindStar"));
		WalkInto(game, star, 30);
		Assert.Equal(1, Stats.GetValue("FindStar"));
		Assert.True(Completion() < ((AncientStar)Dictionary.GetEntryFor(starID).tileObject).cinematicMappings[0].threshold);
		Assert.True(Shows(game, "The star is dim. Bring colour to the world."));
		WaitForGame(game);
		game.Run("seconds 3");
		Assert.Equal(starID, World.GetNodeAt(star.x, star.y).boundObjectIndex);
		Assert.Equal(0, Stats.GetValue("StarReunited"));
	}

	// ---- Job 13 ----

	[Fact]
	public void SaveAndResume_CommitsEveryPeriodAndOnPause_NextRunResumesWorldPositionObjectsTimeStatisticsAndDialogue()
	{
		// First run: meet a friend (its first line), then idle past the commit period.
		Func<TileBoundObject, bool> friend = tbo => (tbo as IntelligentPathingEntity)?.entityType == IntelligentPathingEntity.EntityType.Frog;
		TestGame first = new TestGame().StartPlaying();
		Meet(first, friend, 40);
		Assert.True(Shows(first, "Hello! What lovely colours."));
		WaitForGame(first);
		first.Run("seconds 61");
		(int x, int y) committed = (Map.world_x, Map.world_y);

		// Second run, with no pause or quit before it: the commit carried the world over.
		TestGame second = first.Resume().Run("frames 1");
		Assert.Equal(committed, (Map.world_x, Map.world_y));
		second.Run("click 640 360", "frames 1");
		Assert.Equal(GameController.GamePhase.Game, Phase);
		(int x, int y) side = FreeSide(second);
		second.Step(side.x, side.y);
		(int x, int y) position = (Map.world_x, Map.world_y);
		Assert.NotEqual(committed, position);
		// Creatures placed on the resumed board may cut grass and drop pickups at once, so the
		// nodes' ground and buried objects are compared, and the scenery on the board.
		Func<string> ground = () => string.Join(" ", Nodes().Select(n => ColorUtilities.ColorToString(n.node.color) + "|" + n.node.buriedObject));
		string nodes = ground();
		var objects = Board().Where(b => b.tbo is SceneryObject && StorageMap.HasEntryFor(b.tbo)).ToDictionary(b => b.tbo.GetKey(), b => b.tbo.ToSaveString());
		Color colour = Player.GetObjectColor();
		float painted = Score(PickupType.World_Color), met = Stats.GetValue("CrittersMet");
		TimeOfDay time = TimeSystem.GetInstance().GetTimeOfDay();
		float timer = TimeSystem.GetInstance().currentPhaseTimer;
		second.Run("pause");

		TestGame third = second.Resume().Run("frames 1");
		Assert.Equal(GameController.GamePhase.Title, Phase);
		Assert.Equal(position, (Map.world_x, Map.world_y));
		Assert.Same(Player, Map.GetTileAt(Map.centre_x, Map.centre_y).GetBoundObject());
		AssertColor(colour, Player.GetObjectColor());
		Assert.Equal(nodes, ground());
		Assert.Equal(IdOf(EntryType.Player), World.GetNodeAt(position.x, position.y).boundObjectIndex);
		Assert.NotEqual(IdOf(EntryType.Player), World.GetNodeAt(committed.x, committed.y).boundObjectIndex);
		var resumed = Board().Where(b => b.tbo != null && objects.ContainsKey(b.tbo.GetKey())).ToList();
		Assert.All(resumed, b => Assert.Equal(objects[b.tbo.GetKey()], b.tbo.ToSaveString()));
		Assert.Contains(resumed, b => !b.tbo.ToSaveString().Split('^')[0].EndsWith("~"));
		Assert.Equal(painted, Score(PickupType.World_Color));
		Assert.Equal(met, Stats.GetValue("CrittersMet"));
		Assert.Equal(time, TimeSystem.GetInstance().GetTimeOfDay());
		Assert.InRange(TimeSystem.GetInstance().currentPhaseTimer, timer - 0.1f, timer + 0.1f);

		// The friend's dialogue goes on where it stopped.
		third.Run("click 640 360", "frames 1");
		Meet(third, friend, 40);
		Assert.True(Shows(third, "Have you seen the star?"));
	}

	// ---- The world generator's rules ----

	[Fact]
	public void Generator_KeepsProximityBandsAndCaps_SpawnHoldsOnlyThePlayer_CubeInStartZone_StarAtEndPoint()
	{
		new TestGame().Run("frames 1");
		float farthest = Wrapped(0, 0, EndPoint.x, EndPoint.y);
		var counts = new Dictionary<int, int>();
		foreach (var n in Nodes())
		{
			foreach (int id in new[] { n.node.boundObjectIndex, n.node.buriedObject }.Where(id => id != WorldNode.NO_OBJECT))
			{
				WorldDictionary.DictionaryEntry entry = Dictionary.GetEntryFor(id);
				Assert.InRange(Wrapped(n.x, n.y, 0, 0) / farthest, entry.n_closestProximity, entry.n_furthestProximity);
				counts[id] = counts.GetValueOrDefault(id) + 1;
			}
			if (n.node.HasBuriedObject())
			{
				Assert.Equal(EntryType.Pickup, Dictionary.GetEntryFor(n.node.buriedObject).entryType);
			}
		}
		foreach (KeyValuePair<int, int> count in counts)
		{
			int cap = Dictionary.GetSpawnLimitFor(count.Key);
			Assert.True(cap == WorldDictionary.UNCAPPED || count.Value <= cap, "entry " + count.Key + " over its cap");
			Assert.Equal(count.Value, Dictionary.GetEntryFor(count.Key).currentSpawnCount);
		}
		Assert.Contains(counts, count => count.Value == Dictionary.GetSpawnLimitFor(count.Key));

		WorldNode spawn = World.GetNodeAt(0, 0);
		Assert.Equal(IdOf(EntryType.Player), spawn.boundObjectIndex);
		Assert.False(spawn.HasBuriedObject());
		Assert.False(spawn.canSpawnCritter);
		Assert.Equal(1, counts[IdOf(EntryType.Player)]);
		Assert.Equal(1, counts[IdOf(EntryType.Ancient_Cube)]);
		(int x, int y) cube = NearestNode(IdOf(EntryType.Ancient_Cube));
		Assert.InRange(Wrapped(cube.x, cube.y, 0, 0), 1, World.startZoneRadius);
		Assert.Equal(1, counts[IdOf(EntryType.Ancient_Star)]);
		Assert.Equal(IdOf(EntryType.Ancient_Star), World.GetNodeAt(EndPoint.x, EndPoint.y).boundObjectIndex);
	}

	[Fact]
	public void Generator_TotalsCountWhatWasBuried_WorldColorIsTheWorldSize_AndSurviveARestart()
	{
		TestGame game = new TestGame().Run("frames 1");
		PickupType[] types = { PickupType.Star, PickupType.Coin, PickupType.Note, PickupType.Treasure, PickupType.Relic };
		var buried = types.ToDictionary(type => type, type => Nodes().Count(n => n.node.HasBuriedObject()
			&& ((PickupObject)Dictionary.GetEntryFor(n.node.buriedObject).tileObject).pickupType == type));
		Assert.Contains(buried.Values, count => count > 0);
		Action check = () =>
		{
			foreach (PickupType type in types)
			{
				Assert.Equal(buried[type], World.GetMappingForType(type).GetTotal());
				Assert.Equal(0, Score(type));
			}
			Assert.Equal(World.worldWidth * World.worldHeight, World.GetMappingForType(PickupType.World_Color).GetTotal());
		};
		check();
		game.Run("quit");
		game.Resume().Run("frames 1");
		check();
	}
}
