/// <summary>
/// Play statistics switches that decide where the menus lead: PlayingStatistics.DailyLesson sends
/// "home" to the daily lesson home page instead of the syllabus, and ActiveWeeks shows the activity
/// page instead of the daily goal page. Both are remote switches and are off until turned on.
/// </summary>
public class StatisticsManager
{
    public static class PlayingStatistics
    {
        public static bool DailyLesson { get; set; }
        public static bool ActiveWeeks { get; set; }
    }
}
