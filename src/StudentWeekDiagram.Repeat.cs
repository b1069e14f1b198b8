/*
 * Draws one bar per day of a student's active time, scaled against 30 minutes and colored by
 * level, with each day's initial beneath it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SpiceTools;

public class StudentWeekDiagram : MonoBehaviour
{
	/// <summary>
	/// This many seconds (30 minutes) fills a bar to its initial height.
	/// </summary>
	const float maxSecondsPerDay = 60f * 30f;
	public GameObject[] Days;
	
	public Color BarColorLow;
	public Color BarColorMid;
	public Color BarColorHigh;
	
	float initialHeight;
	float minimumHeight;
	
	public void Awake()
	{
		// The first day's bar sets both the full height and the minimum height for every bar, so
		// Awake must run before Init.
		var bar = Days[0].GetComponentInChildren<Image>();
		initialHeight = bar.rectTransform.Height();
		minimumHeight = bar.rectTransform.VisualHeight();
	}

	public void Init(Student profile)
	{
		// Each ActiveTime entry supplies one date key and a seconds value, and Days needs at least
		// as many slots as there are entries.
		for (int i = 0; i < profile.ActiveTime.Count; i++)
		{
			var keyValue = profile.ActiveTime[i].First();
			var date = DateTime.Parse(keyValue.Key);
			var time = keyValue.Value;
			
			var text = Days[i].GetComponentInChildren<Text>();
			text.text = date.DayOfWeek.ToString().Substring(0, 1);

			var bar = Days[i].GetComponentInChildren<Image>();
			// The fraction is capped at 1.15; e.g. 900 seconds gives 0.5 and the mid color, while
			// 2700 seconds gives 1.15 and the high color.
			var timePercent = Math.Min(1.15f, time / maxSecondsPerDay);
			
			// Zero time hides the bar instead of drawing it at the minimum height.
			if (timePercent <= 0)
			{
				bar.enabled = false;
			}
			else
			{
				bar.enabled = true;
				bar.rectTransform.SetHeight(Math.Max(minimumHeight, timePercent * initialHeight)); 
			
				bar.color = timePercent < 0.5 ? BarColorLow : timePercent < 1 ? BarColorMid : BarColorHigh;
			}
		}
	}
}
