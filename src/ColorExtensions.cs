/*
 * Extension helpers for colors: fading a Graphic through its CanvasRenderer, lerping toward white
 * or black, replacing alpha, and converting to and from RRGGBB hex text.
 */
using UnityEngine;
using System;

public static class ColorExtensions
{
	public static void SetAlpha(this UnityEngine.UI.Graphic graphic, float alpha)
	{
		graphic.canvasRenderer.SetAlpha(alpha);
	}
	
	public static Color ToHighlightColor(this Color color, float value)
	{
		// A positive value lerps toward white and a negative one toward black, by its magnitude.
		return Color.Lerp(color, value > 0 ? Color.white : Color.black, Mathf.Abs(value));
	}

	public static Color WithAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	public static string ToHexRgb(this Color color)
	{
		return ((int)(color.r * 255f)).ToString("X2") + ((int)(color.g * 255f)).ToString("X2") + ((int)(color.b * 255f)).ToString("X2");
	}

	public static Color32 ToColor(this string str)
	{
		if (str.StartsWith("#"))
		{
			str = str.Substring(1);
		}

		int rgb = Convert.ToInt32(str, 16);
		byte r = (byte)((rgb >> 16) & 0xff);
		byte g = (byte)((rgb >> 8) & 0xff);
		byte b = (byte)((rgb >> 0) & 0xff);
		// Alpha is always opaque, so "#FF8000" gives r=255, g=128, b=0, a=255.
		return new Color32(r, g, b, 0xff);
	}
}
