/*
 * Tests helpers from the tile-mapper and colour libraries by checking their outputs against
 * hand-worked values. MapUtilities covers wrapping, radius falloff, power-of-two rounding and
 * cardinal directions, and ColorUtilities covers colour strings and greyscale thresholds. Colour
 * strings are also carried through WorldNode save strings and a hand-built save header.
 * ColorTracker keeps static counts, so its test resets them before and after use, while HSBColor
 * is checked to round-trip and keep its hue.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaVo.TidyTileMapper.Utilities;
using UnityEngine;
using Xunit;

public class LibraryRulesTests
{
	[Fact]
	public void MapUtilities_WrapRadiusFalloffPowerOfTwoAndCardinalSteps()
	{
		for (int n = -25; n <= 25; n++)
		{
			// The expected value folds negatives into 0 to 9: for n = -13, -13 % 10 is -3, and (-3
			// + 10) % 10 is 7.
			Assert.Equal(((n % 10) + 10) % 10, MapUtilities.WrapNumber(n, 10));
		}

		Vector3 centre = new Vector3(5, 5, 0);
		// last starts at 2, above any falloff seen, so the loop checks that the falloff strictly
		// drops as the point moves out 0 to 3 tiles along x.
		float diff, last = 2f;
		for (int d = 0; d <= 3; d++)
		{
			Assert.True(MapUtilities.IsWithinRadius(centre, new Vector3(5 + d, 5, 0), 3, out diff));
			Assert.True(diff < last);
			last = diff;
		}
		MapUtilities.IsWithinRadius(centre, centre, 3, out diff);
		// The falloff is 1 at the centre and 0 exactly at radius 3, and (5,2) still counts as
		// within.
		Assert.Equal(1f, diff, 4);
		MapUtilities.IsWithinRadius(centre, new Vector3(5, 2, 0), 3, out diff);
		Assert.Equal(0f, diff, 4);
		// The offset (2,-3) and the offset (4,0) both lie outside radius 3.
		Assert.False(MapUtilities.IsWithinRadius(centre, new Vector3(7, 2, 0), 3, out diff));
		Assert.False(MapUtilities.IsWithinRadius(centre, new Vector3(9, 5, 0), 3, out diff));

		// Rounds up to a power of two: exact powers stay, while 17 and 21 both give 32.
		Assert.Equal(1, MapUtilities.GetNearestPowerOfTwo(1));
		Assert.Equal(16, MapUtilities.GetNearestPowerOfTwo(16));
		Assert.Equal(32, MapUtilities.GetNearestPowerOfTwo(17));
		Assert.Equal(32, MapUtilities.GetNearestPowerOfTwo(21));

		// The step follows the larger axis of the difference: (2,2) to (-4,3) differs by (-6,1),
		// so the step is (-1,0), and (3,7) differs by (1,5), so the step is (0,1).
		Assert.Equal(new Vector2(1, 0), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(3, 2)));
		Assert.Equal(new Vector2(-1, 0), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(-4, 3)));
		Assert.Equal(new Vector2(0, 1), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(3, 7)));
		Assert.Equal(new Vector2(0, -1), MapUtilities.GetDirectionBetween(new Vector2(2, 2), new Vector2(2, 1)));
	}

	[Fact]
	public void ColorStrings_RoundTripExactlyThroughSaveStrings()
	{
		System.Random random = new System.Random(5);
		// 1/3, 0.9999999 and zero alpha test that the round trip is exact, not merely close.
		var colors = new List<Color> { new Color(0.1f, 1f / 3f, 0.9999999f, 1f), new Color(0, 0, 0, 0), Color.white };
		for (int i = 0; i < 20; i++)
		{
			colors.Add(new Color((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble()));
		}
		foreach (Color c in colors)
		{
			string s = ColorUtilities.ColorToString(c);
			// The save format splits on these four characters, so a colour string holding any of
			// them would break loading.
			Assert.True(s.IndexOfAny(new[] { '|', '^', '~', ',' }) < 0, s);
			Assert.Equal(c, ColorUtilities.StringToColor(s));

			WorldNode node = new WorldNode(3, 4);
			// The 5 and 2 must come back as boundObjectIndex and buriedObject once the save string
			// is parsed by the three-argument constructor.
			node.InitializeNode(c, 5, 2, true);
			WorldNode loaded = new WorldNode(3, 4, node.ToSaveString());
			Assert.Equal(c, loaded.color);
			Assert.Equal(5, loaded.boundObjectIndex);
			Assert.Equal(2, loaded.buriedObject);
		}

		// As TileBoundObject writes its colours: each followed by '|', then '~' and the name IDs.
		string save = string.Concat(colors.Select(c => ColorUtilities.ColorToString(c) + "|")) + "~1|2^payload";
		// Each split yields exactly two parts because colour strings hold no '^' or '~', and the
		// empty piece after the trailing '|' is filtered out.
		string[] header = save.Split('^');
		Assert.Equal(2, header.Length);
		string[] parts = header[0].Split('~');
		Assert.Equal(2, parts.Length);
		Assert.Equal(colors, parts[0].Split('|').Where(p => p != "").Select(ColorUtilities.StringToColor));

		// An empty save string keeps the default colour, and in "|5||" the second '|'-separated
		// field is read as boundObjectIndex.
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
			// At count 9, t is 0.9 and the colour is (1, 0.92, 0.9), which is approximately grey,
			// while count 8 gives (1, 0.84, 0.8), which is not.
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
		// Lerp by 0.7 gives (1, 0.76, 0.7), too washed out for threshold 0.4, and dark grey fails
		// as well.
		Assert.False(ColorUtilities.IsStrong(Color.Lerp(start, Color.white, 0.7f), 0.4f));
		Assert.False(ColorUtilities.IsStrong(ash, 0.4f));
	}

	[Fact]
	public void ColorTracker_DominantIsMostPainted_ResetForgets()
	{
		// ColorTracker counts are static, so resetting first stops earlier tracking from skewing
		// the dominant colour.
		ColorTracker.Reset();
		Color blue = new Color(0.1f, 0.2f, 0.9f);
		ColorTracker.TrackColor(blue);
		ColorTracker.TrackColor(blue);
		for (int i = 0; i < 3; i++)
		{
			// This adds three near-reds against two blues; the three greys are as many as the
			// reds, but the assertion rules out grey as the dominant colour.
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
	public void HSBColor_RoundTripsAndKeepsLyreHue()
	{
		foreach (Color c in new[] { new Color(0.9f, 0.2f, 0.1f, 1f), new Color(0.1f, 0.7f, 0.6f, 0.5f), new Color(0.3f, 0.2f, 0.8f, 1f) })
		{
			HSBColor hsb = HSBColor.FromColor(c);
			Color back = hsb.ToColor();
			// RGB may drift by 0.0001, but alpha must come back exactly.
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
}
