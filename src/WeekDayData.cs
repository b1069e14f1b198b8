/*
 * Wraps one day or week of activity as a graph bar and supplies its colour, label, value and
 * annotation text. The static constructor builds the green rich-text formats used here and by the
 * graph subheading. The instance constructor dispatches on the runtime unit type to set the label,
 * week number and daily goal count. The properties then read the current activity type and
 * granularity each time they are called.
 */
#region Using Directives

using System;

using UnityEngine;

#endregion

public class WeekDayData : BarGraphData
{

#region Public Constants

	public const string BoldTextFormat = "<b>{0}</b>";

	public static readonly string GreenTextFormat;
	public static readonly string GreenBoldTextFormat;

#endregion

#region Private Constants

	private const string WhiteTextFormat = "<color=#FFFFFF>{0}</color>";
	private const string DayDateFormat = "MMM d";

	private static readonly string GreenColorHex;

#endregion

#region Private Variables

	private ActivityData.ActivityHunk unitActivity;

#endregion


#region Constructors

	static WeekDayData()
	{
		GreenColorHex = string.Format("#{0}", ColorUtility.ToHtmlStringRGB((Color) Colors.Green));
		GreenTextFormat = "<color=" + GreenColorHex + ">{0}</color>";
		// Nests the colour format inside the bold format, giving "<b><color=#hex>{0}</color></b>".
		GreenBoldTextFormat = string.Format(BoldTextFormat, GreenTextFormat);
	}

	public WeekDayData(ActivityData.ActivityHunk unitActivity, string label)
	{
		this.unitActivity = unitActivity;
		// When the active-weeks statistic is off, every bar is green whatever its activity.
		Color = unitActivity.IsActive || !StatisticsManager.PlayingStatistics.ActiveWeeks ? Colors.Green : Colors.Grey6;

		// The three handlers cover week units, day units and any other unit type. The last one
		// only sets the plain label.
		TypeHelpers.Match<ActivityData.ActivityHunk, ActivityData.WeekActivity, ActivityData.DayActivity>(unitActivity,
			week =>
			{
				// The ongoing week gets a bold white label.
				Label = week.IsOngoing ? string.Format(BoldTextFormat, string.Format(WhiteTextFormat, label)) : label;
				WeekNumber = week.WeekNumber;
			},
			day =>
			{
				// Days of the ongoing week are white, and the ongoing day is also bold.
				Label = day.ParentWeeklyActivity.IsOngoing ? string.Format(WhiteTextFormat, label) : label;
				if (day.IsOngoing)
				{
					Label = string.Format(BoldTextFormat, Label);
				}

				WeekNumber = day.ParentWeeklyActivity.WeekNumber;

				var goalActivity = day.GetGoalProgress(ProfileActivityView.ActivityType.Value);
				if (goalActivity != null)
				{
					// Stays 0 when the day has no goal progress for the chosen activity type,
					// which suppresses the goal line in Annotation.
					DailyGoalTimesReached = goalActivity.TimesReached;
				}
			},
			unit =>
			{
				Label = label;
			});
	}

#endregion


#region Public Properties

	public int WeekNumber { get; private set; }

	public int DailyGoalTimesReached { get; private set; }

	public bool IsActive
	{
		get { return unitActivity.IsActive; }
	}

	/// <summary>
	/// Read from the unit for the activity type selected at call time, so the bar follows later
	/// type changes.
	/// </summary>
	public override float Value
	{
		get { return unitActivity.GetScaledValue(ProfileActivityView.ActivityType.Value); }
	}

	public DateTime Date
	{
		get { return unitActivity.Date; }
	}

	public override string Annotation
	{
		get
		{
			var value = Value;
			// Zero or negative values get no annotation at all.
			if (value <= 0.0f)
			{
				return string.Empty;
			}

			var annotation = string.Format(ValueAnnotationFormat, value);
			if (DailyGoalTimesReached > 0)
			{
				annotation = string.Format("{0}\nReached the daily goal!", annotation);
			}

			return annotation;
		}
	}

	public string ActivityAnnotation
	{
		get
		{
			if (!StatisticsManager.PlayingStatistics.ActiveWeeks)
			{
				return string.Empty;
			}

			switch (ProfileActivityView.Granularity.Value)
			{
				case ActivityGranularity.Daily:
					// Daily text is the full date, with "Active day" as the second part only when
					// active.
					return string.Format(ActivityAnnotationFormat, unitActivity.Date.ToString("MMM d, yyyy"), unitActivity.IsActive ? "Active day" : string.Empty);
				case ActivityGranularity.Weekly:
					// This cast requires every unit to be a WeekActivity when the granularity is
					// weekly.
					var weekActivity = (ActivityData.WeekActivity) unitActivity;
					var startDate = unitActivity.Date;
					// The end is start plus 6 days, the week's last day.
					var endDate = unitActivity.Date.AddDays(6);
					var todayYear = ActivityData.CurrentDate.Year;

					// Uses the same year rules as the graph heading. Ranges in the current year
					// omit years, and a range crossing years names both.
					var dateRange = todayYear == startDate.Year && todayYear == endDate.Year
						                ? string.Format("{0} – {1}", startDate.ToString(DayDateFormat), endDate.ToString(DayDateFormat))
						                : string.Format(startDate.Year != endDate.Year ? "{0} of {1} – {2} of {3}" : "{0} – {2} of {3}", startDate.ToString(DayDateFormat), startDate.Year, endDate.ToString(DayDateFormat), endDate.Year);

					return string.Format(ActivityAnnotationFormat, dateRange, string.Format("Active days: {0}", weekActivity.ActiveDaysTotal));
				default:
					return string.Empty;
			}
		}
	}

#endregion

#region Private Properties

	private string ValueAnnotationFormat
	{
		get
		{
			var format = string.Empty;
			switch (ProfileActivityView.ActivityType.Value)
			{
				case ActivityType.Time:
					format = "<size=24>{0}</size> min";
					break;
				case ActivityType.Stars:
					format = "<size=24>{0}</size>" + (StatisticsManager.PlayingStatistics.ActiveWeeks ? string.Empty : " stars");
					break;
				default:
					format = "<size=24>{0}</size>";
					break;
			}

			// For an active unit with Time selected this gives "<color=#hex><size=24>{0}</size>
			// min</color>".
			return IsActive ? string.Format(GreenTextFormat, format) : format;
		}
	}

	private string ActivityAnnotationFormat
	{
		get
		{
			if (ProfileActivityView.Granularity.Value == ActivityGranularity.Weekly)
			{
				// Weekly annotations always have a second line, shown in green when the unit is
				// active.
				return "<size=24>{0}</size>\n" + (IsActive ? "<color=" + GreenColorHex + ">{1}</color>" : "{1}");
			}

			// Daily annotations show a second line only for active units, so the inactive format
			// drops argument {1}.
			return "<size=24>{0}</size>" + (IsActive ? "\n<color=" + GreenColorHex + ">{1}</color>" : string.Empty);
		}
	}

#endregion
}
