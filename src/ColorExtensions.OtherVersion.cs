/*
 * Extension helpers for uGUI graphics and colours: set alpha on a graphic's renderer or colour,
 * shade a colour toward white or black, and convert between colours and six-digit hex RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ColorExtensions
{
	public static void SetRendererAlpha(this Graphic graphic, float alpha)
	{
		graphic.canvasRenderer.SetAlpha(alpha);
	}

	public static void SetColorAlpha(this Graphic graphic, float alpha)
	{
		Color color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}

	public static Color Shade(this Color color, float amount)
	{
		// A positive amount blends toward white and zero or negative blends toward black, by
		// |amount|. For example, 0.25 moves a quarter of the way to white and -0.5 moves halfway
		// to black.
		return Color.Lerp(color, (!(amount > 0f)) ? Color.black : Color.white, Mathf.Abs(amount));
	}

	public static Color WithAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	public static string ToHexRgb(this Color color)
	{
		// Each channel is scaled to 0..255 and truncated, so 0.5 gives 127, written "7F". Alpha is
		// not written.
		return ((int)(color.r * 255f)).ToString("X2") + ((int)(color.g * 255f)).ToString("X2") + ((int)(color.b * 255f)).ToString("X2");
	}

	public static Color32 HexToColor32(this string hex)
	{
		if (hex.StartsWith("#"))
		{
			hex = hex.Substring(1);
		}
		// "#FF8000" parses to 0xFF8000, giving r 255, g 128, b 0. Bits above the low 24 are
		// dropped, and alpha is always 255.
		int num = System.Convert.ToInt32(hex, 16);
		byte r = (byte)((num >> 16) & 0xFF);
		byte g = (byte)((num >> 8) & 0xFF);
		byte b = (byte)(num & 0xFF);
		return new Color32(r, g, b, byte.MaxValue);
	}
}
