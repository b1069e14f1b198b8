using System;
using System.Linq;

public static class ActivityDataExtensions
{
    /// <summary>
    /// Days are sorted by Date, so the key order inside each week's dictionary does not affect the
    /// result.
    /// </summary>
    public static ActivityData.DayActivity[] ToDailyActivities(this ActivityData.WeekActivity[] weeks) {
        return weeks.SelectMany(week => week.DailyActivity.Values).OrderBy(day => day.Date).ToArray();
    }

    public static WeekDayData[] WithWeekLabels(this ActivityData.WeekActivity[] weeks)
    {
        int? previousMonth = null;
        int currentYear = ActivityData.CurrentDate.Year;

        string[] weekStrings = weeks.Select(week =>
        {
            if (!previousMonth.HasValue)
            {
                previousMonth = currentYear;
            }

            if (previousMonth.Value != currentYear) {
                return string.Format("{0} ({1})", week.WeekNumber, previousMonth.Value);
            }

            return week.WeekNumber.ToString();
        }).ToArray();

        return weeks.Select((item, index) => new WeekDayData(item, weekStrings[index])).ToArray();
    }

    /// <summary>
    /// Days of the ongoing week get weekday names. Other days show "MMM d" at the first day and at
    /// each change of month, and the day number otherwise, for example "Mar 30", "31", "Apr 1".
    /// previousMonth is updated inside the lambda, so the result depends on ToArray running through
    /// the days in order.
    /// </summary>
    public static WeekDayData[] WithDayLabels(this ActivityData.DayActivity[] days) {
        int? previousMonth = null;
        string[] dateString = days.Select(day => {
            if (day.ParentWeeklyActivity.IsOngoing) {
                return ActivityData.DayStringKeys[day.IndexInWeek];
            }

            if (!previousMonth.HasValue || previousMonth.Value != day.Date.Month) {
                previousMonth = day.Date.Month;
                return day.Date.ToString("MMM d");
            }

            return day.Date.Day.ToString();
        }).ToArray();

        return days.Select((item, index) => new WeekDayData(item, dateString[index])).ToArray();
    }

    /// <summary>
    /// A target value as shown for the activity type: Time values are seconds shown in whole
    /// minutes (anything under a minute but above zero counts as one); other types as they are.
    /// </summary>
    public static int ScaleActivity(this ActivityType activityType, int value)
    {
        if (activityType != ActivityType.Time)
            return value;
        float minutes = (float)TimeSpan.FromSeconds(value).TotalMinutes;
        return minutes > 0 && minutes < 1 ? 1 : (int)minutes;
    }

    /// <summary>The unit appended after a value, with a leading space; empty for types other than Time.</summary>
    public static string GetUnitSuffix(this ActivityType activityType)
    {
        return activityType == ActivityType.Time ? " min" : string.Empty;
    }

    /// <summary>The activity type's name as analytics sends it (lower case).</summary>
    public static string ToApiString(this ActivityType activityType)
    {
        return activityType.ToString().ToLower();
    }
}
