/*
 * Xunit tests that drive the game with TestGame command strings (frames, seconds, key, click,
 * mouse, axis, quit) and then read the singletons it leaves behind: the time system, the board,
 * the audio manager and the dialogue manager. The static helpers gather audio sources, ground-lit
 * objects, board coordinates and colour snapshots, so a test can compare the board before and
 * after its commands. After a Resume, the tests fetch singletons again rather than keep references
 * from the earlier run.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class ServiceJobsTests
{
	/// <summary>
	/// The cast throws InvalidCastException if the scene's AudioManager instance is not a
	/// CaS_AudioManager.
	/// </summary>
	static CaS_AudioManager Audio()
	{
		return (CaS_AudioManager)AudioManager.GetInstance();
	}

	static AudioSource Source(string name)
	{
		// Single throws if no child source has the name, or if more than one does, so a renamed or
		// duplicated source fails here.
		return Audio().GetComponentsInChildren<AudioSource>().Single(s => s.name == name);
	}

	static AudioSource[] EffectSources()
	{
		// Only the sources listed in soundEffects, unlike GetComponentsInChildren, which sees
		// every child AudioSource.
		return Audio().soundEffects.Select(e => e.source).ToArray();
	}

	/// <summary>The bound objects on the board that carry a ground light (the trees).</summary>
	static GroundLight[] GroundLights()
	{
		GameMap map = GameMap.GetInstance();
		// Tiles with no bound object, and objects without a ground light, drop out, so the array
		// can be empty.
		return Tiles(map).Select(t => map.GetTileAt(t.Item1, t.Item2).GetBoundObject()).Where(b => b != null && b.groundLight != null).Select(b => b.groundLight).ToArray();
	}

	static (int, int)[] Tiles(GameMap map)
	{
		// Row-major index to coordinates: with a width of 17, index 20 gives (3, 1).
		return Enumerable.Range(0, map.mapWidth * map.mapHeight).Select(i => (i % map.mapWidth, i / map.mapWidth)).ToArray();
	}

	static Color[,] Snapshot(GameMap map)
	{
		// Color is a struct, so each cell holds a copy that later painting cannot change.
		Color[,] colours = new Color[map.mapWidth, map.mapHeight];
		foreach ((int x, int y) in Tiles(map))
		{
			colours[x, y] = map.GetGameColorAt(x, y);
		}
		return colours;
	}

	/// <summary>The fire's fill: an equal-channel dark grey.</summary>
	static bool Burnt(Color c)
	{
		// For example, (0.1, 0.1, 0.1) counts as burnt, while (0.2, 0.2, 0.2) or any tinted colour
		// does not.
		return ColorUtilities.IsGreyscale(c) && c.r >= 0.075f && c.r <= 0.15f;
	}

	static float Hue(Color c)
	{
		// The hue is a fraction of a full turn, which is why the lyre test compares it with 17/24.
		return HSBColor.FromColor(c).h;
	}

	[Fact]
	public void TimeOfDay_PhasesBlendLightAndFog_EveningLightsTrees_PhaseRestoredOnResume()
	{
		TestGame game = new TestGame().StartPlaying();
		TimeSystem time = TimeSystem.GetInstance();
		Light sun = time.targetLight;
		Assert.Equal(TimeOfDay.Morning, time.GetTimeOfDay());
		Assert.Equal(0.8f, sun.intensity, 3);
		Assert.False(RenderSettings.fog);

		// After the 20 s phase the light blends toward Day over 2 s: half way at 21 s.
		game.Run("seconds 21");
		Assert.Equal(0.9f, sun.intensity, 1);
		Assert.InRange(sun.color.b, 0.75f, 0.95f);
		// 21 + 1.1 = 22.1 s, just past the 22 s that a phase and its blend take together.
		game.Run("seconds 1.1");
		Assert.Equal(TimeOfDay.Day, time.GetTimeOfDay());
		Assert.Equal(1f, sun.intensity, 3);

		// A further 22.1 s moves on one more phase.
		game.Run("seconds 22.1");
		Assert.Equal(TimeOfDay.Twilight, time.GetTimeOfDay());
		Assert.Equal(0.6f, sun.intensity, 3);
		Assert.True(RenderSettings.fog);
		Assert.Equal(0.02f, RenderSettings.fogDensity, 4);
		Assert.All(GroundLights(), l => Assert.False(l.light_GroundLight.enabled));

		game.Run("seconds 22.1");
		Assert.Equal(TimeOfDay.Evening, time.GetTimeOfDay());
		Assert.Equal(0.3f, sun.intensity, 3);
		// Assert.All passes on an empty array, so NotEmpty is needed to keep the check meaningful.
		Assert.NotEmpty(GroundLights());
		Assert.All(GroundLights(), l => Assert.True(l.light_GroundLight.enabled));

		game.Run("quit");
		// Resume reuses the same save folder, so the new run loads the time of day saved by quit.
		game.Resume().Run("frames 1");
		time = TimeSystem.GetInstance();
		Assert.Equal(TimeOfDay.Evening, time.GetTimeOfDay());
		Assert.Equal(0.3f, time.targetLight.intensity, 3);
		Assert.True(RenderSettings.fog);
		Assert.NotEmpty(GroundLights());
		Assert.All(GroundLights(), l => Assert.True(l.light_GroundLight.enabled));
	}

	[Fact]
	public void Lyre_NotesFloodMatchingTilesWithTheirHue_ClearingFire_FireBurnsColourDarkGrey()
	{
		// The single step right comes before the ground colour under the player is read.
		TestGame game = new TestGame().StartPlaying().Step(1, 0);
		GameMap map = GameMap.GetInstance();
		int px = map.centre_x, py = map.centre_y;
		Color ground = map.GetGameColorAt(px, py);
		// Kept so that each tile the flood reaches can be checked against the ground colour it had
		// beforehand.
		Color[,] before = Snapshot(map);

		// Fire is set beside the player on the painted ground, then the lyre is played at once.
		int fx = new[] { px + 1, px - 1 }.First(x => !map.GetTileAt(x, py).HasBoundObject());
		// The cast throws if the scenery added for this id is not a FireNode.
		FireNode fire = (FireNode)map.AddSceneryAt(fx, py, 39);
		fire.InitializeFloodFillNode(map.GetGameColorAt(fx, py));
		Assert.True(map.GetTileAt(fx, py).HasScenery(typeof(FireNode)));

		// Keys 6, 6, 7, 7: blue, blue, violet, violet average (0.25, 0, 1), hue 17/24. The even
		// pauses (wall-clock rhythm) keep saturation high; a little over the lyre's 3 s in all, the
		// brightness is at its top.
		string[] keys = { "Alpha6", "Alpha6", "Alpha7", "Alpha7" };
		for (int i = 0; i < keys.Length; i++)
		{
			// Real sleeps, because the rhythm is timed by the wall clock: the first key comes at
			// once, and 3 × 1020 ms = 3.06 s, just over the lyre's 3 s.
			Thread.Sleep(i == 0 ? 0 : 1020);
			game.Run("key " + keys[i]);
		}
		// Checked before any game time passes, so clearing the fire happens as the last note is
		// played.
		Assert.False(map.GetTileAt(fx, py).HasScenery(typeof(FireNode)));
		// Gives the flood fill a second of game time to spread.
		game.Run("seconds 1");

		float lyreHue = 17f / 24f;
		Assert.Equal(lyreHue, Hue(map.GetGameColorAt(px, py)), 3);
		Assert.Equal(0.9f, HSBColor.FromColor(map.GetGameColorAt(px, py)).b, 2);
		Assert.Equal(lyreHue, Hue(map.GetGameColorAt(fx, py)), 3);
		int flooded = 0;
		Color[,] lit = Snapshot(map);
		foreach ((int x, int y) in Tiles(map))
		{
			Assert.False(Burnt(lit[x, y]), "burnt before any fire spread: " + x + "," + y);
			// Grey tiles are skipped because their hue cannot show the lyre's colour; 0.003
			// matches the three-decimal checks above.
			if (!ColorUtilities.IsGreyscale(lit[x, y]) && Math.Abs(Hue(lit[x, y]) - lyreHue) < 0.003f)
			{
				flooded++;
				Assert.True(ColorUtilities.ApproximatelyEqual(before[x, y], ground, 0.3f), "flooded a tile that did not match: " + x + "," + y);
			}
		}
		// At least three tiles, so the fill spread beyond the player's tile and the fire tile.
		Assert.True(flooded >= 3, "flooded " + flooded);

		// A fire on the flooded ground burns the coloured ground around it dark grey.
		fire = (FireNode)map.AddSceneryAt(fx, py, 39);
		fire.InitializeFloodFillNode(map.GetGameColorAt(fx, py));
		game.Run("seconds 1");
		Assert.True(Burnt(map.GetGameColorAt(fx, py)));
		Assert.True(Burnt(map.GetGameColorAt(px, py)));
		int burnt = 0;
		foreach ((int x, int y) in Tiles(map))
		{
			if (Burnt(map.GetGameColorAt(x, y)))
			{
				burnt++;
				// Every burnt tile was coloured in the lit snapshot, so the fire never spread over
				// grey ground.
				Assert.False(ColorUtilities.IsGreyscale(lit[x, y]), "burnt grey ground: " + x + "," + y);
			}
		}
		// The fire is expected to burn at least as many tiles as the lyre flooded.
		Assert.True(burnt >= flooded, "burnt " + burnt);
	}

	[Fact]
	public void Audio_EffectsByKey_AmbienceFollowsGround_ToggledFromGoalsWithStrikeThrough()
	{
		// One frame leaves the game on the title screen, with audio on by default.
		TestGame game = new TestGame().Run("frames 1");
		CaS_AudioManager audio = Audio();
		Assert.True(audio.IsEnabled());
		// The same title tap and skip click that StartPlaying sends.
		game.Run("click 640 360", "click 100 650", "frames 1");
		AudioSource ambience = Source("Ambience");
		Assert.Equal("Morning Grey", ambience.clip.name);
		Assert.True(ambience.isPlaying);

		Assert.False(Source("Step").isPlaying);
		// The step sound plays only once a step is taken.
		game.Step(1, 0);
		Assert.True(Source("Step").isPlaying);
		game.Step(-1, 0);
		// Stepping back lands on the tile the first step painted, so the ambience switches from
		// the grey clip to the colour clip.
		Assert.Equal("Morning Colour", ambience.clip.name);

		// The Sound button of the goals list; held so the list refreshes while the button is down.
		game.Run("click 80 80", "seconds 0.3");
		Assert.DoesNotContain("Text: ----", game.Show());
		// Holding the mouse on the Sound button for 0.1 s toggles audio, and the entry shows as
		// struck through.
		game.Run("mouse 980 60 0.1");
		Assert.False(audio.IsEnabled());
		Assert.Contains("Text: ----", game.Show());
		Assert.All(audio.GetComponentsInChildren<AudioSource>(), s => Assert.Equal(0f, s.volume));
		game.Run("mouse 980 60 0.1");
		Assert.True(audio.IsEnabled());
		Assert.DoesNotContain("Text: ----", game.Show());
		Assert.All(audio.GetComponentsInChildren<AudioSource>(), s => Assert.Equal(1f, s.volume));
	}

	[Fact]
	public void QualityLevel_PicksGroundBuffersShadowsAndLightForms_WeatherFollowsGround()
	{
		TestGame game = new TestGame().StartPlaying();
		GameMap map = GameMap.GetInstance();
		// High quality gives a 17 × 11 board; Low gives 15 × 9.
		Assert.Equal((17, 11), (map.mapWidth, map.mapHeight));
		Assert.Equal("Ground (High)", map.material.name);
		Assert.Equal(LightShadows.Soft, TimeSystem.GetInstance().targetLight.shadows);
		ShadowMesh shadow = (ShadowMesh)UnityEngine.Object.FindObjectOfType(typeof(ShadowMesh));
		Assert.True(shadow.GetComponentInChildren<MeshRenderer>().enabled);

		WeatherController weather = (WeatherController)UnityEngine.Object.FindObjectOfType(typeof(WeatherController));
		// The weather takes the colour of the tile the player moves onto, before painting it.
		Assert.Equal(map.GetWorldColorAt(0, 0), weather.weatherParticles.startColor);
		game.Step(1, 0);
		Color painted = map.GetWorldColorAt(0, 0);
		Assert.False(ColorUtilities.IsGreyscale(painted));
		// The weather shows the colour of the tile stepped onto before it is painted, which here
		// is still grey.
		Assert.True(ColorUtilities.IsGreyscale(weather.weatherParticles.startColor));
		game.Step(-1, 0);
		Assert.Equal(painted, weather.weatherParticles.startColor);

		// A scene set to Low: the level is set before the first frame builds the world, and the
		// scene's quality objects are told of it as GameController.Awake tells them.
		game = new TestGame();
		PlatformOptimizer.GetInstance().qualityLevel = PlatformOptimizer.QualityLevel.Low;
		// Both calls come before StartPlaying runs its first frame, so the world is built at Low.
		PlatformOptimizer.GetInstance().InitializeQualityLevel();
		game.StartPlaying();
		map = GameMap.GetInstance();
		Assert.Equal((15, 9), (map.mapWidth, map.mapHeight));
		Assert.Equal("Ground (Low)", map.material.name);
		Assert.Equal(LightShadows.None, TimeSystem.GetInstance().targetLight.shadows);
		shadow = (ShadowMesh)UnityEngine.Object.FindObjectOfType(typeof(ShadowMesh));
		Assert.False(shadow.GetComponentInChildren<MeshRenderer>().enabled);
		// 66.2 s is three phases of about 22.07 s each, taking Morning through Day and Twilight to
		// Evening.
		game.Run("seconds 66.2");
		Assert.Equal(TimeOfDay.Evening, TimeSystem.GetInstance().GetTimeOfDay());
		Assert.NotEmpty(GroundLights());
		Assert.All(GroundLights(), l => Assert.False(l.light_GroundLight.enabled));
		// At Low quality the trees keep their ground-light object active while the Light itself
		// stays off.
		Assert.All(GroundLights(), l => Assert.True(l.object_GroundLight.gameObject.activeSelf));
	}

	[Fact]
	public void Ambience_GreyOrColourClipPerTimeOfDay_KeptWhenUnchanged()
	{
		new TestGame().Run("frames 1");
		CaS_AudioManager audio = Audio();
		AudioSource ambience = Source("Ambience");
		Color green = new Color(0.2f, 0.8f, 0.3f);
		// The clip is chosen by whether the ground colour is grey and by the time of day given.
		audio.ProcessGroundColor(Color.grey, TimeOfDay.Evening);
		Assert.Equal("Evening Grey", ambience.clip.name);
		audio.ProcessGroundColor(green, TimeOfDay.Evening);
		Assert.Equal("Evening Colour", ambience.clip.name);
		Assert.True(ambience.isPlaying);

		// The same clip again does not restart it; a time of day without an entry keeps it.
		ambience.Stop();
		audio.ProcessGroundColor(Color.red, TimeOfDay.Evening);
		audio.ProcessGroundColor(Color.grey, TimeOfDay.None);
		Assert.Equal("Evening Colour", ambience.clip.name);
		Assert.False(ambience.isPlaying);

		// Without a time of day the time system's (Morning at the start) is used.
		audio.ProcessGroundColor(green);
		Assert.Equal("Morning Colour", ambience.clip.name);
		Assert.True(ambience.isPlaying);
	}

	[Fact]
	public void SoundEffects_OnlyKnownKeysWhileEnabled_FadeOutSilencesForGood()
	{
		TestGame game = new TestGame().Run("frames 1");
		CaS_AudioManager audio = Audio();
		Assert.All(EffectSources(), s => Assert.False(s.isPlaying));
		// An unknown key plays nothing and does not throw.
		audio.PlaySoundEffect("No Such Key");
		Assert.All(EffectSources(), s => Assert.False(s.isPlaying));

		audio.ToggleAudio();
		audio.PlaySoundEffect("Chime");
		Assert.False(Source("Chime").isPlaying);
		audio.ToggleAudio();
		Vector3 at = new Vector3(3, 0, 2);
		// A positional play moves the effect's source to the given point.
		audio.PlaySoundEffect("Chime", true, at);
		Assert.True(Source("Chime").isPlaying);
		Assert.Equal(at, Source("Chime").transform.position);
		Assert.Single(EffectSources(), s => s.isPlaying);

		// Game over fades every source out over two seconds; turning audio off and on keeps silence.
		audio.FadeOutAll();
		game.Run("seconds 1");
		// Halfway through the two-second fade, volumes are near 0.5.
		Assert.All(audio.GetComponentsInChildren<AudioSource>(), s => Assert.Equal(0.5f, s.volume, 1));
		game.Run("seconds 1.1");
		audio.ToggleAudio();
		// Toggling audio off and on after the fade does not bring the volume back.
		audio.ToggleAudio();
		Assert.True(audio.IsEnabled());
		Assert.All(audio.GetComponentsInChildren<AudioSource>(), s => Assert.Equal(0f, s.volume));
	}

	[Fact]
	public void IncrementalDialogue_AdvancesAcrossRuns_WrapsAndMarksCompleted()
	{
		TestGame game = new TestGame().Run("frames 1");
		const string first = "Hello! What lovely colours.", second = "Have you seen the star?";
		Assert.Equal(first, DialogueManager.GetInstance().GetDialogue("FriendLine").dialogueEntry);
		Assert.False(DialogueManager.GetInstance().IsDialogueCompleted("FriendLine"));
		game.Run("quit");

		game.Resume().Run("frames 1");
		DialogueManager dialogue = DialogueManager.GetInstance();
		// The second run continues from the position saved by the first. Reading the last line
		// marks the dialogue completed, and the next read wraps back to the first line.
		Assert.Equal(second, dialogue.GetDialogue("FriendLine").dialogueEntry);
		Assert.True(dialogue.IsDialogueCompleted("FriendLine"));
		Assert.Equal(first, dialogue.GetDialogue("FriendLine").dialogueEntry);

		// A saved position past the lines (lines removed since) starts over; Reset does too.
		PreviewLabs.PlayerPrefs.SetInt("FriendLine_DIALOGUE", 5);
		Assert.Equal(first, dialogue.GetDialogue("FriendLine").dialogueEntry);
		dialogue.ResetDialogue("FriendLine");
		Assert.Equal(first, dialogue.GetDialogue("FriendLine").dialogueEntry);
		// An unknown id returns an entry with empty text, rather than null or an exception.
		Assert.Equal(string.Empty, dialogue.GetDialogue("Nobody").dialogueEntry);
	}
}
