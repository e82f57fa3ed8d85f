using UnityEngine;

/// <summary>
/// Counts the colours painted on the ground by hue, so shades of one hue count together. Greys are
/// not colours here and are not counted.
/// </summary>
public static class ColorTracker
{
	const int HUE_BUCKETS = 12;

	static int[] counts = new int[HUE_BUCKETS];
	static Color[] averages = new Color[HUE_BUCKETS];

	public static void TrackColor(Color c)
	{
		if (ColorUtilities.IsGreyscale(c))
		{
			return;
		}

		// Buckets are centred on the hues, so pure red falls in the middle of bucket 0.
		int bucket = Mathf.RoundToInt(HSBColor.FromColor(c).h * HUE_BUCKETS) % HUE_BUCKETS;
		counts[bucket]++;
		averages[bucket] = Color.Lerp(averages[bucket], c, 1f / counts[bucket]);
	}

	/// <summary>
	/// The average of the shades of the hue painted most; white when nothing has been painted.
	/// </summary>
	public static Color GetDominantColor()
	{
		int best = 0;
		for (int i = 1; i < HUE_BUCKETS; i++)
		{
			if (counts[i] > counts[best])
			{
				best = i;
			}
		}
		return counts[best] > 0 ? averages[best] : Color.white;
	}

	public static void Reset()
	{
		counts = new int[HUE_BUCKETS];
		averages = new Color[HUE_BUCKETS];
	}
}
