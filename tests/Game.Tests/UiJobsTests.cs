/*
 * Plays the game through its host the way a player would, with frames, clicks, keys, held mouse
 * and axis input and elapsed seconds. Each test then checks the phase the game controller reports,
 * the UI hubs' visibility and layout states, the saved player prefs and the lines the game writes
 * to the console. Resume starts a new host on the same save folder, so a test can check what an
 * earlier run left behind. xUnit builds a new instance for each test: the constructor sends
 * console output into this instance's log, which Count searches, and Dispose restores the writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Phase = GameController.GamePhase;
using State = UIElement.LayoutState;

/// <summary>
/// Jobs 1, 3, 8, 9 and 14 (start, opening, achievements, score hub, game over) and the UI layer's
/// rules they rest on, driven through the host's scene with a player's input.
/// </summary>
public class UiJobsTests : IDisposable
{
	/// <summary>
	/// Keeps the writer that was active before the redirect, so Dispose can put it back.
	/// </summary>
	readonly TextWriter console = Console.Out;
	readonly StringWriter log = new StringWriter();

	public UiJobsTests()
	{
		// From here on, every console write lands in log for the rest of the test, across every
		// run the test starts, including unknown-command notices, analytics events and any
		// exception text.
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(console);
	}

	static CaS_UILayout UI => CaS_UILayout.GetInstance();
	static Phase CurrentPhase => GameController.GetInstance().currentGamePhase;

	/// <summary>
	/// Counts non-overlapping literal matches in the whole log, with Regex.Escape making any regex
	/// metacharacters literal. It matches substrings, so the analytics prefix without a player ID
	/// counts each full event line.
	/// </summary>
	int Count(string line)
	{
		return Regex.Matches(log.ToString(), Regex.Escape(line)).Count;
	}

	/// <summary>
	/// Single throws when no node or more than one node has the ID, so a lookup also asserts that
	/// the ID is unique in the list.
	/// </summary>
	static AchievementNode Node(string id)
	{
		return UI.achievementHub.GetComponentsInChildren<AchievementNode>().Single(n => n.achievement.achievementID == id);
	}

	[Fact]
	public void Job1_Start_TitleAfterStorage_SecondRunAddsScoreHub()
	{
		TestGame game = new TestGame();
		// A new TestGame has run no frame yet, so the title text is not shown.
		Assert.Equal(Phase.Initializing, CurrentPhase);
		Assert.DoesNotContain("Tap to begin", game.Show());

		game.Run("frames 1");
		string shown = game.Show();
		Assert.Equal(Phase.Title, CurrentPhase);
		Assert.Contains("Text: Colour the world\\nTap to begin", shown);
		Assert.False(UI.scoreHub.IsVisible());
		Assert.DoesNotContain("World %", shown);
		// A key the engine has no code for is answered as an unknown command, and the run goes on.
		game.Run("key F5", "quit");
		Assert.Equal(1, Count("Unknown command: key F5"));

		// The score hub is hidden on a fresh save but shown on the next run of the same save.
		TestGame next = game.Resume().Run("frames 1", "seconds 1");
		shown = next.Show();
		Assert.Equal(Phase.Title, CurrentPhase);
		Assert.Contains("Text: Colour the world\\nTap to begin", shown);
		Assert.True(UI.scoreHub.IsVisible());
		Assert.Contains("Text: World %", shown);
		// The total text is the total converted with default formatting; for Star no rounding is
		// applied.
		Assert.Equal("" + WorldMap.GetInstance().GetMappingForType(PickupType.Star).GetTotal(), UI.scoreHub.GetEntryForPickupType(PickupType.Star).totalText.text);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void Job3_Opening_TypesDialogue_SkipOrBackEndsIt_SavedWorldGoesStraightToGame()
	{
		const string line = "Long ago the star fell, and the land lost\nits colour.";
		TestGame game = new TestGame().Run("frames 1", "click 640 360", "seconds 0.5");
		TextMesh dialogue = UI.dialogueHub.dialogueElement.textMesh;
		string typed = dialogue.text;
		Assert.Equal(Phase.Introduction, CurrentPhase);
		// A non-empty strict prefix after 0.5 s, which grows after five more frames, shows that
		// the line is typed out over time.
		Assert.True(typed.Length > 0 && typed.Length < line.Length && line.StartsWith(typed), typed);
		game.Run("frames 5");
		Assert.True(dialogue.text.Length > typed.Length && line.StartsWith(dialogue.text), dialogue.text);
		Assert.Contains("Text: Skip", game.Show());

		// This click hits the skip button, as StartPlaying also relies on; the later dialogue line
		// never reaches the log.
		game.Run("click 100 650", "seconds 0.3");
		string shown = game.Show();
		Assert.Equal(Phase.Game, CurrentPhase);
		Assert.Contains("Text: Arrows or hold the mouse to walk, keys 1-9 play the lyre", shown);
		Assert.Contains("Text: Welcome, wanderer.", shown);
		Assert.DoesNotContain("Text: Skip", shown);
		Assert.DoesNotContain("Walk, and the ground remembers", log.ToString());
		game.Run("quit");

		// The log still holds the first run's output, so a count of 1 shows the resumed save
		// skipped the opening cinematic.
		game.Resume().Run("frames 1", "click 640 360", "frames 1");
		Assert.Equal(Phase.Game, CurrentPhase);
		Assert.False(UI.skipHub.IsVisible());
		Assert.Equal(1, Count("Beginning cinematic phase: Long ago"));

		// Joystick1Button16 acts as Back and also ends the opening.
		new TestGame().Run("frames 1", "click 640 360", "seconds 0.5", "key Joystick1Button16", "frames 1");
		Assert.Equal(Phase.Game, CurrentPhase);
		Assert.True(UI.inputHelpHub.IsVisible());
	}

	[Fact]
	public void Job8_AchievementList_OpensScrollsCloses_StartToggles_CheckAchievementCompletesOnce()
	{
		// The click at 80 80 opens the achievement list.
		TestGame game = new TestGame().StartPlaying().Run("click 80 80", "seconds 0.3");
		string shown = game.Show();
		Assert.True(UI.achievementHub.IsVisible());
		Assert.Contains("Text: 0: Meet a creature", shown);
		Assert.Contains("Text: 11: Wander for a minute", shown);
		Assert.Contains("Text: 0 / 60", shown);

		// Holding the mouse low on the list for 0.5 s scrolls it so the first entry leaves view;
		// holding it higher scrolls it back.
		game.Run("mouse 1150 270 0.5");
		Assert.DoesNotContain("Text: 0: Meet a creature", game.Show());
		Assert.Contains("Text: 11: Wander for a minute", game.Show());
		game.Run("mouse 1150 450 0.5");
		Assert.Contains("Text: 0: Meet a creature", game.Show());

		// Closing the list raises CheckAchievement to 1 and sends one analytics event carrying the
		// player ID.
		game.Run("click 1150 650", "seconds 0.3");
		Assert.False(UI.achievementHub.IsVisible());
		Assert.Equal(1f, PlayerStatistics.GetInstance().GetValue("CheckAchievement"));
		Assert.Contains("Text: Done: Look at your goals", game.Show());
		string analytics = "Analytics event: Cube & Star, Achievements, CheckAchievement, " + GameController.GetInstance().playerID + ", 1";
		Assert.Equal(1, Count(analytics));

		game.Run("key Joystick1Button17", "seconds 0.3");
		Assert.True(UI.achievementHub.IsVisible());
		// A second close raises the statistic to 2 but sends no second event, because the goal is
		// already complete.
		game.Run("key Joystick1Button17", "seconds 0.3");
		Assert.False(UI.achievementHub.IsVisible());
		Assert.Equal(2f, PlayerStatistics.GetInstance().GetValue("CheckAchievement"));
		Assert.Equal(1, Count("Analytics event: Cube & Star, Achievements, CheckAchievement"));
		Assert.Equal(Phase.Game, CurrentPhase);

		// Leaving home completes a goal far down the list; the list opened next shows it.
		game.Run("axis Horizontal 1 1.1", "frames 3", "click 80 80", "seconds 0.3");
		Assert.Equal(1f, PlayerStatistics.GetInstance().GetValue("LeaveHome"));
		Assert.Contains("Text: 7: Leave home", game.Show());
	}

	[Fact]
	public void Job9_ScoreHub_IndicatorShowsScoresForItsLifetime_AlertingPickupShowsItAgain()
	{
		// Opening the score hub directly hides its indicator while the hub is shown.
		TestGame game = new TestGame().StartPlaying().Run("click 1200 80", "seconds 0.3");
		Assert.True(UI.scoreHub.IsVisible());
		Assert.False(UI.scoreIndicator.IsVisible());
		string shown = game.Show();
		Assert.Contains("Text: World %", shown);
		foreach (ScoreHub.ScoreEntry entry in UI.scoreHub.scoreEntries)
		{
			WorldMap.PickupScoreMappings mapping = WorldMap.GetInstance().GetMappingForType(entry.pickupType);
			Assert.Equal("" + mapping.GetPrintableScore(), entry.scoreText.text);
			Assert.Equal("" + Math.Round(mapping.GetTotal(), 2), entry.totalText.text);
			// World_Color is labelled "World %"; every other type uses its enum name.
			Assert.Contains("Text: " + (entry.pickupType == PickupType.World_Color ? "World %" : "" + entry.pickupType), shown);
		}
		Assert.True(WorldMap.GetInstance().GetMappingForType(PickupType.Star).GetTotal() > 0);

		// After 3.5 s the hub has hidden itself and the "Score" indicator is back.
		game.Run("seconds 3.5");
		Assert.False(UI.scoreHub.IsVisible());
		Assert.Contains("Text: Score", game.Show());

		// Walking paints the ground and surfaces a buried pickup; picking it up alerts.
		for (int i = 0; i < 3; i++)
		{
			game.Step(1, 0);
		}
		GenericPickup pickup = null;
		int px = 0, py = 0;
		GameMap map = GameMap.GetInstance();
		// The board is scanned for the first pickup without a cinematic, since those switch the
		// game to a cinematic phase. px and py are set after the check, so when the loops stop
		// they hold that tile's world point.
		for (int x = 0; x < map.mapWidth && pickup == null; x++)
		{
			for (int y = 0; y < map.mapHeight && pickup == null; y++)
			{
				pickup = map.GetTileAt(x, y).GetBoundObject() as GenericPickup;
				if (pickup != null && pickup.pickupCinematic != null)
				{
					pickup = null;
				}
				map.MapToWorldCoordinates(x, y, out px, out py);
			}
		}
		Assert.NotNull(pickup);
		PickupType type = pickup.pickupType;
		Assert.False(UI.scoreHub.IsVisible());
		Assert.True(game.WalkTo(px, py, 20));
		int mx, my;
		map.WorldToMapCoordinates(px, py, out mx, out my);
		// WalkTo stops within one tile in Manhattan distance, so the difference is a unit step.
		// For example, a pickup at centre_x+1 gives Step(1, 0).
		game.Step(mx - map.centre_x, my - map.centre_y).Run("seconds 0.3");
		Assert.True(UI.scoreHub.IsVisible());
		// A score of "1" shows the first pickup of that type was counted, and picking it up
		// reopened the hub.
		Assert.Equal("1", UI.scoreHub.GetEntryForPickupType(type).scoreText.text);
	}

	/// <summary>Reaches the end-game achievement the way the finale does (job 12 owns the finale).</summary>
	static TestGame ReachGameOver(TestGame game)
	{
		// Setting this statistic and running one frame puts the game in GameOver.
		PlayerStatistics.GetInstance().SetValue("StarReunited", 1);
		return game.Run("frames 1");
	}

	static float[] Volumes()
	{
		return AudioManager.GetInstance().GetComponentsInChildren<AudioSource>().Select(s => s.volume).ToArray();
	}

	[Fact]
	public void Job14_GameOver_SummaryInPaintedColour_RestartWipesSave_ExitAndBackQuit()
	{
		TestGame game = new TestGame().StartPlaying();
		// The paint colour is taken before walking; the summary hue is later compared with it.
		Color paint = GameController.GetInstance().player.GetObjectColor();
		for (int i = 0; i < 4; i++)
		{
			game.Step(1, 0);
		}
		game.Run("pause");
		// Pausing saves the position: four steps right from 0,0 is "4,0".
		Assert.Equal("4,0", PreviewLabs.PlayerPrefs.GetString("CS"));
		Assert.All(Volumes(), v => Assert.Equal(1f, v));

		ReachGameOver(game);
		Assert.Equal(Phase.GameOver, CurrentPhase);
		Assert.Contains("Text: Thank you for playing.", game.Show());
		game.Run("seconds 1");
		// The music fades: volumes sit mid-range one second in and reach zero by 2.5 s.
		Assert.All(Volumes(), v => Assert.InRange(v, 0.3f, 0.7f));
		game.Run("seconds 1.5");
		Assert.All(Volumes(), v => Assert.Equal(0f, v));
		string shown = game.Show();
		Assert.Contains("Text: You brought colour back to the world.", shown);
		Assert.Contains("Text: Play Again", shown);
		Assert.DoesNotContain("Text: Goals", shown);
		Color summary = UI.gameOverHub.summaryText.textMesh.color;
		Assert.NotEqual(Color.white, summary);
		// Hues are compared within 0.05 rather than exactly, and the summary must not be white.
		Assert.InRange(Math.Abs(HSBColor.FromColor(paint).h - HSBColor.FromColor(summary).h), 0f, 0.05f);
		foreach (ScoreHub.ScoreEntry entry in UI.gameOverHub.scoreEntries)
		{
			Assert.Equal("" + Math.Round(WorldMap.GetInstance().GetMappingForType(entry.pickupType).GetTotal(), 2), entry.totalText.text);
		}

		// Play Again resets the save: a new map, no GameTime or achievement keys, and the position
		// back at "0,0", then the title.
		game.Run("click 500 100", "seconds 1");
		Assert.Equal(Phase.Title, CurrentPhase);
		Assert.True(GameMap.GetInstance().IsNewMap());
		Assert.False(PreviewLabs.PlayerPrefs.HasKey("GameTime"));
		Assert.False(PreviewLabs.PlayerPrefs.HasKey("ACH_Reunited"));
		Assert.Equal("0,0", PreviewLabs.PlayerPrefs.GetString("CS"));
		Assert.Contains("Text: Colour the world\\nTap to begin", game.Show());

		// The fresh world ends again (its achievement was wiped with the save); Back quits.
		ReachGameOver(game.StartPlaying());
		Assert.Equal(Phase.GameOver, CurrentPhase);
		// Back from GameOver stops the host.
		game.Run("key Joystick1Button16");
		Assert.True(game.host.Stopped);

		// The click at 780 100 also stops the host.
		TestGame other = ReachGameOver(new TestGame().StartPlaying()).Run("click 780 100");
		Assert.True(other.host.Stopped);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void UIElement_TimedShowAndHide_HiddenTakesNoInput_InitialisationHubBlocks()
	{
		TestGame game = new TestGame().Run("frames 1");
		UIElement help = UI.inputHelpHub;
		// Show(1f) shows the element for a limited time. It stays Appearing after five frames and
		// is Active after fifteen frames and 0.8 s.
		help.Show(1f);
		Assert.Equal(State.Appearing, help.currentState);
		game.Run("frames 5");
		Assert.Equal(State.Appearing, help.currentState);
		game.Run("frames 10", "seconds 0.8");
		Assert.Equal(State.Active, help.currentState);
		// Calling Show(1f) again on an active element counts about a second from this call: Active
		// at 0.9 s, Disappearing by 1.1 s, Inactive 0.3 s later.
		help.Show(1f);
		game.Run("seconds 0.9");
		Assert.Equal(State.Active, help.currentState);
		game.Run("seconds 0.2");
		Assert.Equal(State.Disappearing, help.currentState);
		game.Run("seconds 0.3");
		Assert.Equal(State.Inactive, help.currentState);
		Assert.DoesNotContain("keys 1-9", game.Show());
		// Show() with no duration stays Active.
		help.Show();
		game.Run("seconds 5");
		Assert.Equal(State.Active, help.currentState);

		// The score hub's OnHide brings back its indicator: hiding the hidden hub must not (every
		// cinematic hides it).
		UI.scoreHub.Hide();
		Assert.Equal(State.Inactive, UI.scoreIndicator.currentState);

		// The hidden achievement list would swallow every tap: a held mouse walks only while it is hidden.
		game.Run("click 640 360", "click 100 650", "frames 1", "mouse 1000 360 0.1", "seconds 0.3");
		Assert.Equal(1, GameMap.GetInstance().world_x);
		// With the list open, the same hold leaves world_x unchanged.
		game.Run("key Joystick1Button17", "mouse 1000 360 0.1", "seconds 0.3");
		Assert.Equal(1, GameMap.GetInstance().world_x);

		// The list's restart shows the initialisation hub; while it appears nothing else may show.
		game.Run("click 300 60");
		Assert.Equal(State.Appearing, UI.initializationHub.currentState);
		UI.scoreHub.Show(-1f);
		Assert.Equal(State.Inactive, UI.scoreHub.currentState);
	}

	[Fact]
	public void Achievement_ListedByGoal_SurvivesProgramRestart_WipedByGameRestart()
	{
		const string analytics = "Analytics event: Cube & Star, Achievements, CheckAchievement";
		TestGame game = new TestGame().StartPlaying().Run("key Joystick1Button17");
		AchievementNode[] nodes = UI.achievementHub.GetComponentsInChildren<AchievementNode>();
		// The order is fixed by goal, not alphabetical by ID.
		Assert.Equal(new[] { "Friendly", "Goals", "Inspiring", "Painter", "Reunited", "Seeker", "Treasure", "Wanderer", "Collector", "Shaker", "Stargazer", "Minute" },
			nodes.Select(n => n.achievement.achievementID));
		// Closing the list completes the Goals achievement and sends one event before the quit.
		game.Run("key Joystick1Button17", "quit");
		Assert.Equal(1, Count(analytics));

		// The struck-through Goals entry comes back from the save in the next program run.
		TestGame next = game.Resume().Run("frames 1", "click 640 360", "key Joystick1Button17");
		Assert.True(Node("Goals").strikethrough.activeSelf);
		Assert.False(Node("Friendly").strikethrough.activeSelf);
		// Closing again raises the statistic but sends no event and shows no completion message.
		next.Run("key Joystick1Button17", "frames 1");
		Assert.Equal(2f, PlayerStatistics.GetInstance().GetValue("CheckAchievement"));
		Assert.Equal(1, Count(analytics));
		Assert.DoesNotContain("Done: Look at your goals", next.Show());

		// Restart from the list wipes ACH_Goals, so the next close completes the goal again and
		// sends a second event.
		next.Run("key Joystick1Button17", "click 300 60", "seconds 1");
		Assert.Equal(Phase.Title, CurrentPhase);
		Assert.False(PreviewLabs.PlayerPrefs.HasKey("ACH_Goals"));
		next.StartPlaying().Run("key Joystick1Button17");
		Assert.False(Node("Goals").strikethrough.activeSelf);
		next.Run("key Joystick1Button17", "frames 1");
		Assert.Equal(2, Count(analytics));
		Assert.Contains("Text: Done: Look at your goals", next.Show());
	}

	[Fact]
	public void PlayerStatistics_RoundsToEntryPlaces_TransformsToPercentage_IgnoresUnknownKeys()
	{
		// After 3.5 s the saved GameTime lies between 2.9 and 3.6 and is stored rounded to one
		// decimal.
		TestGame game = new TestGame().StartPlaying().Run("seconds 3.5");
		PlayerStatistics stats = PlayerStatistics.GetInstance();
		float time = PreviewLabs.PlayerPrefs.GetFloat("GameTime");
		Assert.InRange(time, 2.9f, 3.6f);
		Assert.Equal((float)Math.Round(time, 1), time);

		// Rounded before the goal is checked: 2.6 trees stored as 3 completes "Shake three trees".
		stats.SetValue("TreesJostled", 2.6f);
		Assert.Equal(3f, PreviewLabs.PlayerPrefs.GetFloat("TreesJostled"));
		Assert.True(PreviewLabs.PlayerPrefs.HasKey("ACH_Shaker"));

		// With no stalker met yet, the percentage is 0, not infinity.
		stats.SetValue("StalkersInspired", 1);
		Assert.Equal(0f, stats.GetValue("InspiredPercent"));
		// With 3 met and 1 inspired, the stored percentage is 1/3 rounded to 0.33.
		stats.SetValue("StalkersMet", 3);
		stats.SetValue("StalkersInspired", 1);
		Assert.Equal(0.33f, PreviewLabs.PlayerPrefs.GetFloat("InspiredPercent"));
		// Raising StalkersMet to 4 recomputes 1/4 = 0.25 without StalkersInspired being set again.
		stats.IncrementValue("StalkersMet", 1);
		Assert.Equal(0.25f, stats.GetValue("InspiredPercent"));

		// A key that is not a statistic is not stored by either setter and reads back as 0.
		stats.SetValue("NoSuchStatistic", 5);
		stats.IncrementValue("NoSuchStatistic", 1);
		Assert.False(PreviewLabs.PlayerPrefs.HasKey("NoSuchStatistic"));
		Assert.Equal(0f, stats.GetValue("NoSuchStatistic"));
	}
}
