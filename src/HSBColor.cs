using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each from 0 to 1, plus alpha.
/// </summary>
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// Greys, with no hue, come back with hue and saturation 0.
	/// </summary>
	public static HSBColor FromColor(Color color)
	{
		float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
		float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
		float delta = max - min;
		HSBColor hsb = new HSBColor(0f, max > 0f ? delta / max : 0f, max, color.a);

		if (delta > 0f)
		{
			if (max == color.r)
			{
				hsb.h = Mathf.Repeat((color.g - color.b) / delta, 6f) / 6f;
			}
			else if (max == color.g)
			{
				hsb.h = ((color.b - color.r) / delta + 2f) / 6f;
			}
			else
			{
				hsb.h = ((color.r - color.g) / delta + 4f) / 6f;
			}
		}
		return hsb;
	}

	/// <summary>
	/// The hue wraps, so -0.1 is read as 0.9.
	/// </summary>
	public Color ToColor()
	{
		float sector = Mathf.Repeat(h, 1f) * 6f;
		int i = (int)sector;
		float f = sector - i;
		float p = b * (1f - s);
		float q = b * (1f - s * f);
		float t = b * (1f - s * (1f - f));

		switch (i)
		{
			case 0: return new Color(b, t, p, a);
			case 1: return new Color(q, b, p, a);
			case 2: return new Color(p, b, t, a);
			case 3: return new Color(p, q, b, a);
			case 4: return new Color(t, p, b, a);
			default: return new Color(b, p, q, a);
		}
	}

	public override string ToString()
	{
		return "HSBA(" + h + ", " + s + ", " + b + ", " + a + ")";
	}
}
