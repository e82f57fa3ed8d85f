using System;
using UnityEngine;

/// <summary>
/// Colour tests and changes shared by the ground and the objects. The tests look at red, green
/// and blue only; alpha is carried through unchanged.
/// </summary>
public static class ColorUtilities
{
	/// <summary>
	/// Largest channel spread, or channel, still read as none at all.
	/// </summary>
	const float TOLERANCE = 0.01f;
	/// <summary>
	/// Largest channel spread read as approximately grey. A colour faded 90% toward white has at
	/// most a tenth of its spread left, 0.1, so the player's last fade step counts as grey.
	/// </summary>
	const float APPROXIMATE_GREY_SPREAD = 0.15f;

	static float Spread(Color c)
	{
		return Mathf.Max(c.r, Mathf.Max(c.g, c.b)) - Mathf.Min(c.r, Mathf.Min(c.g, c.b));
	}

	public static bool IsGreyscale(Color c)
	{
		return Spread(c) <= TOLERANCE;
	}

	public static bool IsApproximatelyGreyscale(Color c)
	{
		return Spread(c) < APPROXIMATE_GREY_SPREAD;
	}

	public static bool IsBlack(Color c)
	{
		return Mathf.Max(c.r, Mathf.Max(c.g, c.b)) <= TOLERANCE;
	}

	/// <summary>
	/// True when the channels differ by at least threshold, i.e. the colour is far from grey.
	/// </summary>
	public static bool IsStrong(Color c, float threshold)
	{
		return Spread(c) >= threshold;
	}

	/// <summary>
	/// True when no channel differs by more than tolerance.
	/// </summary>
	public static bool ApproximatelyEqual(Color a, Color b, float tolerance = 0.1f)
	{
		return Mathf.Abs(a.r - b.r) <= tolerance && Mathf.Abs(a.g - b.g) <= tolerance && Mathf.Abs(a.b - b.b) <= tolerance;
	}

	/// <summary>
	/// Shifts the tone by adding the same offset to every channel, so hue is kept and greys stay
	/// grey: amount itself, or with randomise a random offset between -amount and amount.
	/// </summary>
	public static Color VaryColor(Color c, float amount, bool randomise = false)
	{
		float offset = randomise ? UnityEngine.Random.Range(-amount, amount) : amount;
		return new Color(Mathf.Clamp01(c.r + offset), Mathf.Clamp01(c.g + offset), Mathf.Clamp01(c.b + offset), c.a);
	}

	/// <summary>
	/// Moves the colour toward white by amount (0 unchanged, 1 white).
	/// </summary>
	public static Color BrightenColor(Color c, float amount)
	{
		return new Color(c.r + (1f - c.r) * amount, c.g + (1f - c.g) * amount, c.b + (1f - c.b) * amount, c.a);
	}

	/// <summary>
	/// Moves the colour toward black by amount (0 unchanged, 1 black).
	/// </summary>
	public static Color DarkenColor(Color c, float amount)
	{
		return new Color(c.r * (1f - amount), c.g * (1f - amount), c.b * (1f - amount), c.a);
	}

	public static Color FlipColor(Color c)
	{
		return new Color(1f - c.r, 1f - c.g, 1f - c.b, c.a);
	}

	/// <summary>
	/// A random hue at full saturation and brightness.
	/// </summary>
	public static Color GetRandomColor()
	{
		return new HSBColor(UnityEngine.Random.value, 1f, 1f, 1f).ToColor();
	}

	public static Color GetRandomGreyscaleColor()
	{
		float value = UnityEngine.Random.Range(0.25f, 0.75f);
		return new Color(value, value, value, 1f);
	}

	/// <summary>
	/// The exact bits of r, g, b and a as 32 hex digits, so the colour reads back unchanged and the
	/// text holds none of the save strings' separators.
	/// </summary>
	public static string ColorToString(Color c)
	{
		return ChannelToString(c.r) + ChannelToString(c.g) + ChannelToString(c.b) + ChannelToString(c.a);
	}

	static string ChannelToString(float channel)
	{
		return BitConverter.ToInt32(BitConverter.GetBytes(channel), 0).ToString("X8");
	}

	/// <summary>
	/// Reads ColorToString's text; channels missing from the text are 0, so an empty string gives
	/// (0, 0, 0, 0), the colour of a new WorldNode.
	/// </summary>
	public static Color StringToColor(string s)
	{
		float[] channels = new float[4];
		for (int i = 0; i < 4 && (i + 1) * 8 <= s.Length; i++)
		{
			channels[i] = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToInt32(s.Substring(i * 8, 8), 16)), 0);
		}
		return new Color(channels[0], channels[1], channels[2], channels[3]);
	}
}
