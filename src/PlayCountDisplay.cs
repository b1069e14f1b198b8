/*
 * Shows a play count either in full with thousands separators or shortened to K or M with at most
 * one decimal.
 */
using System;
using UnityEngine;

public class PlayCountDisplay : ColoredNumberDisplay
{
	public bool IsShortened { get; set; }

	protected override void UpdateValue()
	{
		base.UpdateValue();
		Text.text = (IsShortened ? GetShortenedValue() : GetFormattedValue());
	}

	private string GetFormattedValue()
	{
		// The invariant culture always groups with commas, e.g. 1234567 gives "1,234,567" and 0
		// gives "0".
		return Value.ToString("##,0", System.Globalization.CultureInfo.InvariantCulture);
	}

	private string GetShortenedValue()
	{
		if (Value < 1000)
		{
			return GetFormattedValue();
		}
		// Below 10,000 one decimal of thousands is kept (1234 gives "1.2K"), below a million it
		// rounds to whole thousands (12345 gives "12K"), from ten million it rounds to whole
		// millions (12345678 gives "12M"), and in between one decimal of millions is kept (1234567
		// gives "1.2M").
		return ((Value < 10000) ? string.Format("{0}K", (float)Math.Round((float)Value / 1000f, 1)) : ((Value < 1000000) ? string.Format("{0}K", Mathf.RoundToInt((float)Value / 1000f)) : ((Value >= 10000000) ? string.Format("{0}M", Mathf.RoundToInt((float)Value / 1000000f)) : string.Format("{0}M", (float)Math.Round((float)Value / 1000000f, 1)))));
	}
}
