/*
 * Draws one bar per day of a student's active time. Each bar's height scales with the seconds
 * active against a 30-minute target, and its colour marks low, mid or high use. Awake reads the
 * first day's bar height as full scale and its minimum height as the floor. Init then fills one
 * Days entry per ActiveTime entry, in order.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StudentWeekDiagram : MonoBehaviour
{
    public GameObject[] Days;
    public Color BarColorLow;
    public Color BarColorMid;
    public Color BarColorHigh;
    /// <summary>
    /// 1800 seconds, or 30 minutes, in a day counts as a value of 1, which is full height.
    /// </summary>
    private const float maxSecondsPerDay = 1800f;
    private float initialHeight;
    private float minimumHeight;

    public void Awake()
    {
        var image = this.Days[0].GetComponentInChildren<Image>();
        this.initialHeight = image.rectTransform.GetHeight();
        this.minimumHeight = image.rectTransform.GetMinHeight();
    }
    
    public void Init(Student profile) 
    {
        for (int i = 0; i < profile.ActiveTime.Count; ++i) 
        {
            // Only the first pair of each entry is read: its key is parsed as a date and its value
            // as seconds.
            var entry = profile.ActiveTime[i].First();
            DateTime date = DateTime.Parse(entry.Key);
            int seconds = entry.Value;

            var text = this.Days[i].GetComponentInChildren<Text>();
            // The day label is the first letter of the weekday name, for example "M" for Monday.
            text.text = date.DayOfWeek.ToString().Substring(0, 1);

            var image = this.Days[i].GetComponentInChildren<Image>();
            // The value is capped at 1.15. For example, 900 s gives 0.5 and the mid colour, while
            // 2700 s gives 1.5, which is capped to 1.15 for the high colour and 1.15 times full
            // height.
            float value = Math.Min(1.15f, seconds / maxSecondsPerDay);
            
            // A day with zero seconds has its bar hidden entirely.
            if (value <= 0) 
            {
                image.enabled = false;
            } else 
            {
                image.enabled = true;
                
                // The height never drops below the minimum read in Awake, so short days still show
                // a visible bar.
                image.rectTransform.SetHeight(
                    Math.Max(this.minimumHeight, value * this.initialHeight)
                );
                image.color = value < 0.5 ? this.BarColorLow : value < 1 ? this.BarColorMid : this.BarColorHigh;
            }
        }
    }
}
