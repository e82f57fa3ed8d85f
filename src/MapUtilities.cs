using UnityEngine;

public static class MapUtilities
{
	/// <summary>
	/// Wraps into [0, maximum), as WrappedMultiArray does: -1 with maximum 10 gives 9 and 23 gives 3.
	/// </summary>
	public static int WrapNumber(int number, int maximum)
	{
		return WrappedMultiArray<int>.WrapNumber(number, maximum);
	}

	/// <summary>
	/// True when point lies no farther than radius from centre; diff is then 1 at the centre
	/// falling to 0 at the edge (a radius of 0 holds only the centre, with diff 1).
	/// </summary>
	public static bool IsWithinRadius(Vector3 centre, Vector3 point, int radius, out float diff)
	{
		float distance = Vector3.Distance(centre, point);
		diff = radius > 0 ? Mathf.Clamp01(1f - distance / radius) : 1f;
		return distance <= radius;
	}

	/// <summary>
	/// The smallest power of two at or above n, e.g. 17 gives 32 and 16 gives 16.
	/// </summary>
	public static int GetNearestPowerOfTwo(int n)
	{
		int power = 1;
		while (power < n)
		{
			power *= 2;
		}
		return power;
	}

	/// <summary>
	/// One cardinal step from a toward b along the larger difference; x wins a tie and equal points
	/// give zero.
	/// </summary>
	public static Vector2 GetDirectionBetween(Vector2 a, Vector2 b)
	{
		Vector2 d = b - a;
		if (Mathf.Abs(d.x) >= Mathf.Abs(d.y))
		{
			return new Vector2(d.x > 0 ? 1 : (d.x < 0 ? -1 : 0), 0);
		}
		return new Vector2(0, d.y > 0 ? 1 : -1);
	}
}
