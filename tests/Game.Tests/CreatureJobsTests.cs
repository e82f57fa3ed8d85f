using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CreatureJobsTests
{
	static readonly int[][] Directions = { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } };

	static GameMap Map
	{
		get { return GameMap.GetInstance(); }
	}

	/// <summary>Every object of exactly type T bound to a board tile, nearest the player first.</summary>
	static List<T> Bound<T>(Func<T, bool> match = null) where T : TileBoundObject
	{
		var found = new List<T>();
		for (int x = 0; x < Map.mapWidth; x++)
		{
			for (int y = 0; y < Map.mapHeight; y++)
			{
				T tbo = Map.GetTileAt(x, y).GetBoundObject() as T;
				if (tbo != null && tbo.GetType() == typeof(T) && (match == null || match(tbo)))
				{
					found.Add(tbo);
				}
			}
		}
		return found.OrderBy(FromPlayer).ToList();
	}

	static List<PickupObject> Pickups()
	{
		var found = new List<PickupObject>();
		for (int x = 0; x < Map.mapWidth; x++)
		{
			for (int y = 0; y < Map.mapHeight; y++)
			{
				PickupObject p = Map.GetTileAt(x, y).GetBoundObject() as PickupObject;
				if (p != null)
				{
					found.Add(p);
				}
			}
		}
		return found;
	}

	static int FromPlayer(TileBoundObject tbo)
	{
		return Math.Abs(tbo.GetParentTile().x - Map.centre_x) + Math.Abs(tbo.GetParentTile().y - Map.centre_y);
	}

	static List<SceneryObject> Trees(Func<SceneryObject, bool> match)
	{
		return Bound<SceneryObject>(t => t.sceneryType == SceneryObject.SceneryType.Scenery_Tree && match(t));
	}

	/// <summary>A direction to bump the object in from a free tile before it, or null.</summary>
	static int[] FreeSide(TileBoundObject tbo, Func<int[], bool> match = null)
	{
		GameTile tile = tbo.GetParentTile();
		return Directions.FirstOrDefault(d => Map.GetTileAt(tile.x - d[0], tile.y - d[1]) is GameTile before && !before.IsOccupied() && (match == null || match(d)));
	}

	static TileBoundObject Beyond(TileBoundObject tbo, int[] d)
	{
		GameTile tile = Map.GetTileAt(tbo.GetParentTile().x + d[0], tbo.GetParentTile().y + d[1]);
		return tile == null ? null : tile.GetBoundObject();
	}

	static bool Beside(TileBoundObject a, TileBoundObject b)
	{
		return Math.Abs(a.GetParentTile().x - b.GetParentTile().x) <= 1 && Math.Abs(a.GetParentTile().y - b.GetParentTile().y) <= 1;
	}

	static int Wrap(int n)
	{
		return MapUtilities.WrapNumber(n, WorldMap.GetInstance().worldWidth);
	}

	/// <summary>Distance between two world coordinates, the short way round the wrapping world.</summary>
	static int Apart(int a, int b)
	{
		int half = WorldMap.GetInstance().worldWidth / 2;
		return Math.Abs(Wrap(a - b + half) - half);
	}

	/// <summary>One step toward a world tile, onto it when next to it.</summary>
	static void StepToward(TestGame game, int wx, int wy)
	{
		int gx, gy;
		Map.WorldToMapCoordinates(wx, wy, out gx, out gy);
		int ox = gx - Map.centre_x, oy = gy - Map.centre_y;
		if (Math.Abs(ox) + Math.Abs(oy) == 1)
		{
			game.Step(ox, oy);
		}
		else
		{
			game.WalkTo(wx, wy, 1);
		}
	}

	static bool IsPlayerOn(int wx, int wy)
	{
		return Map.world_x == Wrap(wx) && Map.world_y == Wrap(wy);
	}

	/// <summary>Walks onto the world tile (wx, wy) and reports whether the player stands there.</summary>
	static bool StandOn(TestGame game, int wx, int wy)
	{
		for (int i = 0; i < 40 && !IsPlayerOn(wx, wy); i++)
		{
			StepToward(game, wx, wy);
		}
		return IsPlayerOn(wx, wy);
	}

	static float Stat(string name)
	{
		return PlayerStatistics.GetInstance().GetValue(name);
	}

	/// <summary>
	/// Chases a creature, a step at a time toward where it is now, and bumps into it; true once its
	/// dialogue cinematic has begun.
	/// </summary>
	static bool Meet(TestGame game, IntelligentPathingEntity who, int maxSteps)
	{
		for (int i = 0; i < maxSteps && who.gameObject.activeSelf; i++)
		{
			StepToward(game, who.world_x, who.world_y);
			if (GameController.GetInstance().currentGamePhase == GameController.GamePhase.Cinematic)
			{
				return who.dialogueCinematic.gameObject.activeSelf;
			}
		}
		return false;
	}

	/// <summary>Runs the current cinematic to its end and gives each dialogue line it printed in full.</summary>
	static List<string> Dialogue(TestGame game)
	{
		TextElement element = CaS_UILayout.GetInstance().dialogueHub.dialogueElement;
		var lines = new List<string>();
		for (int i = 0; i < 1000 && GameController.GetInstance().currentGamePhase == GameController.GamePhase.Cinematic; i++)
		{
			if (element.textState == TextElement.TextState.Active && element.gameObject.activeInHierarchy && (lines.Count == 0 || lines[lines.Count - 1] != element.textMesh.text))
			{
				lines.Add(element.textMesh.text);
			}
			game.Run("frames 1");
		}
		return lines;
	}

	static bool IsGeneratedName(string name)
	{
		NameGenerator names = (NameGenerator)UnityEngine.Object.FindObjectOfType(typeof(NameGenerator));
		return names.firstParts.Any(first => names.lastParts.Any(last => name == first + last));
	}

	static float Stars()
	{
		return WorldMap.GetInstance().GetMappingForType(PickupType.Star).GetScore();
	}

	/// <summary>Bumps the nearest tree that has a free tile before it and gives it, once it has stopped shaking.</summary>
	static SceneryObject ShakeATree(TestGame game, SceneryObject other = null)
	{
		foreach (SceneryObject tree in Trees(t => t != other))
		{
			int[] d = FreeSide(tree);
			if (d != null && StandOn(game, Wrap(tree.world_x - d[0]), Wrap(tree.world_y - d[1])))
			{
				game.Step(d[0], d[1]).Run("seconds 0.5");
				return tree;
			}
		}
		return null;
	}

	/// <summary>Shakes trees and walks onto the stars they drop until the player has count stars.</summary>
	static void CollectStars(TestGame game, int count)
	{
		for (int i = 0; i < 40 && Stars() < count; i++)
		{
			PickupObject star = Pickups().Where(p => p.pickupType == PickupType.Star).OrderBy(FromPlayer).FirstOrDefault();
			if (star != null)
			{
				StandOn(game, star.world_x, star.world_y);
			}
			else
			{
				ShakeATree(game);
			}
		}
	}

	[Fact]
	public void Jostle_BumpedTreeShakesDropsPickupsBesideItAndPassesTheBumpOn()
	{
		TestGame game = new TestGame().StartPlaying();

		// The nearest tree with another tree beyond it and a free tile before it.
		Func<SceneryObject, int[]> side = t => FreeSide(t, d => Beyond(t, d) is SceneryObject);
		SceneryObject first = Trees(t => side(t) != null).First();
		int dx = side(first)[0], dy = side(first)[1];
		SceneryObject second = (SceneryObject)Beyond(first, side(first));
		Assert.True(StandOn(game, Wrap(first.world_x - dx), Wrap(first.world_y - dy)));
		var lying = Pickups();

		game.Step(dx, dy);

		Assert.Equal(1, Stat("TreesJostled"));
		foreach (SceneryObject tree in new[] { first, second })
		{
			Assert.True(tree.animationTarget.animation.IsPlaying("Jostle"));
			Assert.Contains(Pickups(), p => !lying.Contains(p) && Beside(p, tree));
		}
		Assert.Contains("Text: " + first.objectName + "\n", game.Show());
		Assert.Contains(first.objectName, new[] { "Old Oak", "Silver Birch", "Tall Pine" });
	}

	[Fact]
	public void Jostle_BuriedPickupDropsFirstAndOnce_NoNewBumpWhileTheTreeShakes()
	{
		TestGame game = new TestGame().StartPlaying();

		SceneryObject tree = Trees(t => FreeSide(t) != null && Map.GetNodeForGameCoord(t.GetParentTile().x, t.GetParentTile().y).HasBuriedObject()).First();
		int dx = FreeSide(tree)[0], dy = FreeSide(tree)[1];
		WorldNode node = WorldMap.GetInstance().GetNodeAt(tree.world_x, tree.world_y);
		int buried = node.buriedObject;
		Assert.True(StandOn(game, Wrap(tree.world_x - dx), Wrap(tree.world_y - dy)));
		var lying = Pickups();

		// Held for less than the tree's shake: the player's own bump ends first and it bumps again
		// while the tree still shakes, which starts nothing.
		string axis = dx != 0 ? "Horizontal " + dx : "Vertical " + dy;
		game.Run("axis " + axis + " " + (tree.animationTarget.animation["Jostle"].length * 0.8f).ToString(System.Globalization.CultureInfo.InvariantCulture));
		Assert.Equal(1, Stat("TreesJostled"));
		PickupObject drop = Assert.Single(Pickups(), p => !lying.Contains(p) && Beside(p, tree));
		Assert.Equal(buried, drop.objectID);
		Assert.False(WorldMap.GetInstance().GetNodeAt(tree.world_x, tree.world_y).HasBuriedObject());

		lying = Pickups();
		game.Run("seconds 0.5").Step(dx, dy);
		Assert.Equal(2, Stat("TreesJostled"));
		drop = Assert.Single(Pickups(), p => !lying.Contains(p) && Beside(p, tree));
		Assert.Contains(drop.objectID, tree.pickupObjectIDs);
	}

	[Fact]
	public void Creatures_MeetingAFriendCountsItPlaysItsNamedDialogue_TheBrainHubShowsIt()
	{
		TestGame game = new TestGame().StartPlaying();
		IntelligentPathingEntity friend = Bound<IntelligentPathingEntity>().First();

		Assert.True(Meet(game, friend, 60));
		Assert.Equal(1, Stat("CrittersMet"));
		Assert.Equal(0, Stat("FriendsMet"));
		List<string> lines = Dialogue(game);
		Assert.Equal(2, lines.Count);
		Assert.True(IsGeneratedName(lines[0]), lines[0]);
		Assert.Equal("Hello! What lovely colours.", lines[1]);
		Assert.Equal(GameController.GamePhase.Game, GameController.GetInstance().currentGamePhase);
		Assert.Equal(1, Stat("FriendsMet"));

		// Met again at once it would take a star, but the player has none to give. The brain hub
		// names it and shows its counters.
		Color colour = friend.GetObjectColor();
		Assert.True(Meet(game, friend, 1));
		BrainHub hub = CaS_UILayout.GetInstance().brainHub;
		Assert.True(IsGeneratedName(hub.targetName.text), hub.targetName.text);
		Assert.Equal(friend.brain.squaresColored.ToString(), hub.squareCount.text);
		Assert.Equal(friend.brain.starsCollected.ToString(), hub.starCount.text);
		Assert.Contains("Text: " + hub.targetName.text + "\n", game.Show());
		string name = hub.targetName.text;
		lines = Dialogue(game);
		Assert.Equal(name, lines[0]);
		Assert.Equal("Have you seen the star?", lines[1]);
		Assert.Equal(0, Stars());
		Assert.Equal(colour, friend.GetObjectColor());
		Assert.Equal(2, Stat("CrittersMet"));
		Assert.Equal(0, Stat("StalkersMet"));
	}

	[Fact]
	public void Stalker_TakesAStarOnlyOnARepeatedMeeting_IsInspiredByItsCount_ThenTakesNoMore()
	{
		TestGame game = new TestGame().StartPlaying();
		CollectStars(game, 3);
		PlayerStalker stalker = Bound<PlayerStalker>().First();

		// The first meeting only talks: the stalker has a dialogue, so a star waits for the next one.
		Assert.True(Meet(game, stalker, 60));
		float stars = Stars();
		Assert.True(stars >= 3);
		Assert.Equal(new[] { "Give me a star..." }, Dialogue(game));
		Assert.Equal(stars, Stars());
		for (int given = 1; given <= stalker.starCountToColor; given++)
		{
			Assert.True(Meet(game, stalker, 1));
			Assert.Equal(stars - given, Stars());
			Dialogue(game);
		}
		Assert.Equal(1, Stat("StalkersInspired"));
		Assert.Equal(3, Stat("StalkersMet"));
		Assert.Equal(0.33f, Stat("InspiredPercent"));

		// Coloured now, it takes no more stars and speaks as a coloured stalker.
		Assert.True(Meet(game, stalker, 1));
		Assert.Equal(new[] { "I can see colour again!" }, Dialogue(game));
		Assert.Equal(stars - 2, Stars());
		Assert.Equal(1, Stat("StalkersInspired"));
	}

	[Fact]
	public void Critter_AppearsWhenGrassOnAMarkedNodeIsCut_MeetingItCountsABee()
	{
		TestGame game = new TestGame().StartPlaying();

		// Friends paint as they wander and grass grows on strongly painted ground: the player walks
		// onto the nearest grass on a node marked for a critter, and cuts it.
		Critter critter = null;
		for (int i = 0; i < 80 && critter == null; i++)
		{
			var marked = new List<WorldNode>();
			for (int x = 0; x < Map.mapWidth; x++)
			{
				for (int y = 0; y < Map.mapHeight; y++)
				{
					if (Map.GetTileAt(x, y).HasScenery(typeof(Plant)) && Map.GetNodeForGameCoord(x, y).canSpawnCritter)
					{
						marked.Add(Map.GetNodeForGameCoord(x, y));
					}
				}
			}
			WorldNode nearest = marked.OrderBy(n => Apart(n.x, Map.world_x) + Apart(n.y, Map.world_y)).FirstOrDefault();
			if (nearest == null)
			{
				game.Run("seconds 0.5");
			}
			else
			{
				StepToward(game, nearest.x, nearest.y);
			}
			critter = Bound<Critter>().FirstOrDefault();
			if (critter != null)
			{
				WorldNode cut = Assert.Single(marked, n => !n.canSpawnCritter);
				Assert.True(Apart(cut.x, critter.world_x) <= 1 && Apart(cut.y, critter.world_y) <= 1);
			}
		}
		Assert.NotNull(critter);

		Assert.True(Meet(game, critter, 60));
		Assert.Equal(1, Stat("CrittersMet"));
		Assert.Equal("Bee", CaS_UILayout.GetInstance().brainHub.targetName.text);
		Assert.Equal(new[] { "Bzz!" }, Dialogue(game));
		Assert.Equal(1, Stat("CrittersGreeted"));
	}

	[Fact]
	public void Stalker_WalksTheFoundPathStepByStepAroundScenery()
	{
		TestGame game = new TestGame().StartPlaying();
		PlayerStalker stalker = Bound<PlayerStalker>().First();

		// The player stands still, so board coordinates stay put while the stalker is watched.
		var planned = new Queue<GameTile>();
		List<Vector2> found = null;
		int followed = 0, detours = 0;
		GameTile at = stalker.GetParentTile(), start = at;
		TileBoundObject[,] board = new TileBoundObject[Map.mapWidth, Map.mapHeight];
		for (int frame = 0; frame < 1000; frame++)
		{
			for (int x = 0; x < Map.mapWidth; x++)
			{
				for (int y = 0; y < Map.mapHeight; y++)
				{
					board[x, y] = Map.GetTileAt(x, y).GetBoundObject();
				}
			}
			int before = stalker.movementPath == null ? 0 : stalker.movementPath.Count;
			game.Run("frames 1");
			GameTile now = stalker.GetParentTile();
			if (now != at)
			{
				Assert.Equal(1, Math.Abs(now.x - at.x) + Math.Abs(now.y - at.y));
				Assert.True(board[now.x, now.y] == null || board[now.x, now.y] is PickupObject, "" + board[now.x, now.y]);
				if (planned.Count > 0)
				{
					Assert.Same(planned.Dequeue(), now);
					followed++;
				}
				if (found != null)
				{
					// The first step of a found path is taken at once; the rest follow it.
					GameTile next = now;
					foreach (Vector2 step in found)
					{
						next = Map.GetTileAt(next.x + (int)step.x, next.y + (int)step.y);
						planned.Enqueue(next);
					}
					if (found.Count + 1 > Math.Abs(next.x - start.x) + Math.Abs(next.y - start.y))
					{
						detours++;
					}
					found = null;
				}
				at = now;
			}
			int count = stalker.movementPath == null ? 0 : stalker.movementPath.Count;
			if (count > before)
			{
				(found, start) = (new List<Vector2>(stalker.movementPath), now);
				planned.Clear();
			}
			else if (found == null && count + (stalker.IsMoving() ? 1 : 0) != planned.Count)
			{
				planned.Clear();
			}
		}
		Assert.True(followed >= 10);
		Assert.True(detours >= 1);
	}

	static bool Grown(Plant plant)
	{
		return plant.plantTips.All(t => t.IsComplete());
	}

	static List<Plant> Grass()
	{
		var found = new List<Plant>();
		for (int x = 0; x < Map.mapWidth; x++)
		{
			for (int y = 0; y < Map.mapHeight; y++)
			{
				found.AddRange(Map.GetTileAt(x, y).GetAllScenery().OfType<Plant>());
			}
		}
		return found;
	}

	[Fact]
	public void Pool_GrassComesBackFromThePoolGrowingFromTheGround()
	{
		TestGame game = new TestGame().StartPlaying();
		game.Step(1, 0).Run("seconds 2.5");

		// Walking on, grown grass falls off the board's edge into the pool; grass placed on ground
		// coming onto the board (ahead, or back over the painted way) comes out of the pool, so a
		// grown plant shows up again at another world tile.
		var grown = new Dictionary<Plant, (int x, int y)>();
		Plant reused = null;
		bool back = false;
		for (int i = 0; i < 40 && reused == null; i++)
		{
			back |= game.WalkTo(back ? 0 : 13, 0, 1);
			List<Plant> grass = Grass();
			foreach (Plant plant in grass)
			{
				(int x, int y) at;
				if (grown.TryGetValue(plant, out at) && at != (plant.world_x, plant.world_y))
				{
					reused = plant;
				}
				else if (Grown(plant))
				{
					grown[plant] = (plant.world_x, plant.world_y);
				}
			}
		}
		Assert.NotNull(reused);
		Assert.DoesNotContain(reused.plantTips, t => t.IsComplete());
		// Grass cut by a passing creature waits up to 4 s to regrow, then grows for up to 2 s.
		game.Run("seconds 6.5");
		Assert.True(Grown(reused));
	}

	[Fact]
	public void Pool_AColourOrbComesBackFromThePoolInItsNewColour()
	{
		TestGame game = new TestGame().StartPlaying();
		ColorPickup orb = null;
		SceneryObject tree = null;
		for (int i = 0; i < 20 && orb == null; i++)
		{
			tree = ShakeATree(game);
			orb = Pickups().OfType<ColorPickup>().FirstOrDefault();
		}
		Assert.NotNull(orb);
		GameObject copy = orb.gameObject;
		Assert.True(StandOn(game, orb.world_x, orb.world_y));
		Assert.False(copy.activeSelf);

		// The next orb, shaken from other trees, is the same pooled object in a colour of the tree
		// that dropped it.
		for (int i = 0; i < 20 && !copy.activeSelf; i++)
		{
			ShakeATree(game, tree);
		}
		orb = copy.GetComponent<ColorPickup>();
		Assert.Contains(orb, Pickups());
		Color now = orb.GetObjectColor();
		Assert.Contains(Bound<SceneryObject>(t => Beside(t, orb)), t => t.GetObjectColors().Skip(1).Contains(now));
		Assert.All(copy.GetComponent<ColorableEntity>().meshFilter.mesh.colors, c => Assert.Equal(now, c));
	}
}
