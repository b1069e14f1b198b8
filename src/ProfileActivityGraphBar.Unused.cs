/*
 * Builds the bars of a profile activity graph. ActivityBarData wraps one activity hunk, which may
 * be a week, a day or another kind. From it the class derives the bar colour, a rich-text label,
 * the value and two annotation strings. The value and annotations read the view's current activity
 * type and granularity on every access. ProfileActivityGraphBar draws one such item: it tints its
 * indicator green or grey and ties the activity annotation to its button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProfileActivityGraphBar : BarGraphBar
{
    [SerializeField] private Image activityIndicator = null;
    [SerializeField] private Button activityAnnotationActiveArea = null;

    public override void CustomizeFromData(BarGraphData barData)
    {
        base.CustomizeFromData(barData);
        // Throws InvalidCastException if the graph hands this bar data of another BarGraphData
        // type; the base customization has already run by then.
        var activityData = (ActivityBarData)barData;
        activityIndicator.color = activityData.IsActive ? Colors.Green : Colors.Grey6;
        TieAnnotation(activityAnnotationActiveArea, activityData.ActivityAnnotation);
    }
}

public class ActivityBarData
    : BarGraphData
{
    public const string BoldTextFormat = "<b>{0}</b>";
    private const string WhiteTextFormat = "<color=#FFFFFF>{0}</color>";
    private const string DayDateFormat = "MMM d";
    public static readonly string GreenTextFormat;
    public static readonly string GreenBoldTextFormat;
    /// <summary>
    /// GreenColorHex is assigned first because both green formats are built from it.
    /// </summary>
    static ActivityBarData()
    {
        // GreenBoldTextFormat keeps its {0} slot: "<b><color=#hex>{0}</color></b>".
        GreenColorHex = string.Format("#{0}", ColorExtensions.ToHexRgb(Colors.Green));
        GreenTextFormat = "<color=" + GreenColorHex + ">{0}</color>";
        GreenBoldTextFormat = string.Format(BoldTextFormat, GreenTextFormat);
    }

    private static readonly string GreenColorHex;

    /// <summary>
    /// Color is fixed here from IsActive, while Value and the annotations are recomputed on each
    /// read.
    /// </summary>
    public ActivityBarData(ActivityData.ActivityHunk activity, string label)
    {
        this.activity = activity;
        Color = activity.IsActive ? Colors.Green : Colors.Grey6;
        // Labels of an ongoing week are bold white. Days of an ongoing week are white, and the
        // ongoing day is also bold. Other activity kinds keep the label as is and leave WeekNumber
        // at 0.
        TypeHelpers.Match<ActivityData.ActivityHunk, ActivityData.WeekActivity, ActivityData.DayActivity>(activity, week =>
        {
            // For example, the label "W3" of an ongoing week becomes
            // "<b><color=#FFFFFF>W3</color></b>".
            Label = week.IsOngoing ? string.Format(BoldTextFormat, string.Format(WhiteTextFormat, label)) : label;
            WeekNumber = week.WeekNumber;
        }, day =>
        {
            Label = day.ParentWeeklyActivity.IsOngoing ? string.Format(WhiteTextFormat, label) : label;
            if (day.IsOngoing)
                Label = string.Format(BoldTextFormat, Label);
            WeekNumber = day.ParentWeeklyActivity.WeekNumber;
        }, other => Label = label);
    }

    public int WeekNumber { get; private set; }

    public bool IsActive { get { return activity.IsActive; } }

    public override float Value
    {
        // Read on every access, so bars follow the current activity type without being rebuilt.
        get { return activity.GetScaledValue(ProfileActivityView.ActivityType.Value); }
    }

    public DateTime Date
    {
        get { return activity.Date; }
    }

    public override string Annotation
    {
        get
        {
            // Value is read once, so the zero check and the printed number come from the same
            // scaled value.
            float value = Value;
            // Zero or negative values show no annotation.
            return value <= 0
                ? string.Empty
                : string.Format(ValueAnnotationFormat, value);
        }
    }

    public string ActivityAnnotation
    {
        get
        {
            switch (ProfileActivityView.Granularity.Value)
            {
                case ActivityGranularity.Daily:
                    return string.Format(ActivityAnnotationFormat,
                        activity.Date.ToString("MMM d, yyyy"),
                        activity.IsActive ? "Active day" : string.Empty);
                case ActivityGranularity.Weekly:
                    // Under Weekly granularity, bars are expected to wrap week activity; this cast
                    // fails otherwise.
                    var weeklyActivity = (ActivityData.WeekActivity)activity;
                    DateTime startDate = activity.Date;
                    // End is 6 days after the start; for example, Mar 4 gives Mar 10.
                    DateTime endDate = activity.Date.AddDays(6);
                    // Years are shown only when the start or end year differs from the current
                    // date's year; a week from Dec 29 of Y to Jan 4 of Y+1 prints both years,
                    // while a past week within one year prints its year once, after the end date.
                    int currentYear = ActivityData.CurrentDate.Year;
                    string dateRange =
                        currentYear != startDate.Year || currentYear != endDate.Year
                            ? (startDate.Year == endDate.Year
                                ? string.Format("{0} – {2} of {3}",
                                    startDate.ToString(DayDateFormat), startDate.Year,
                                    endDate.ToString(DayDateFormat), endDate.Year)
                                : string.Format("{0} of {1} – {2} of {3}",
                                    startDate.ToString(DayDateFormat), startDate.Year,
                                    endDate.ToString(DayDateFormat), endDate.Year))
                            : string.Format("{0} – {1}",
                                startDate.ToString(DayDateFormat), endDate.ToString(DayDateFormat));
                    return string.Format(ActivityAnnotationFormat, dateRange,
                        string.Format("Active days: {0}", weeklyActivity.ActiveDaysTotal));
            }
            // Reached for any granularity other than Daily or Weekly.
            return string.Empty;
        }
    }

    private string ValueAnnotationFormat
    {
        get
        {
            var format = string.Empty;
            switch (ProfileActivityView.ActivityType.Value)
            {
                case ActivityType.Time:
                    // Time values get a " min" suffix after the sized number; other activity types
                    // show the bare number.
                    format = "<size=24>{0}</size> min";
                    break;
                default:
                    format = "<size=24>{0}</size>";
                    break;
            }
            // Wrapping keeps the {0} slot inside, for example "<color=#hex><size=24>{0}</size>
            // min</color>".
            return IsActive ? string.Format(GreenTextFormat, format) : format;
        }
    }

    private string ActivityAnnotationFormat
    {
        get
        {
            switch (ProfileActivityView.Granularity.Value)
            {
                case ActivityGranularity.Weekly:
                    // The weekly second line always shows; the daily one only when active, since
                    // its text is empty otherwise.
                    return "<size=24>{0}</size>\n" + (IsActive ? "<color=" + GreenColorHex + ">{1}</color>" : "{1}");
                default:
                    // The second line and its newline are added only when active.
                    return "<size=24>{0}</size>" + (IsActive ? "\n<color=" + GreenColorHex + ">{1}</color>" : string.Empty);
            }
        }
    }

    /// <summary>
    /// Set only by the constructor; every property here reads through it.
    /// </summary>
    private ActivityData.ActivityHunk activity;
}
