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

    public static WdKJXRA[] WithWeekLabels(this ActivityData.WeekActivity[] weeks)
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

        return weeks.Select((item, index) => new WdKJXRA(item, weekStrings[index])).ToArray();
    }

    /// <summary>
    /// Days of the ongoing week get weekday names. Other days show "MMM d" at the first day and at
    /// each change of month, and the day number otherwise, for example "Mar 30", "31", "Apr 1".
    /// previousMonth is updated inside the lambda, so the result depends on ToArray running through
    /// the days in order.
    /// </summary>
    public static WdKJXRA[] WithDayLabels(this ActivityData.DayActivity[] days) {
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

        return days.Select((item, index) => new WdKJXRA(item, dateString[index])).ToArray();
    }
}
