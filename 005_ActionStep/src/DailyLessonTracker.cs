/// <summary>
/// Keeps the daily-lesson status that the server sent with the profile (daily_lesson_status), for the
/// syllabus that is played; updated when a profile is loaded for the first time.
/// </summary>
public static class DailyLessonTracker
{
    /// <summary>The server's daily-lesson status of the loaded profile, or null.</summary>
    public static object ProdData { get; private set; }

    public static void UpdateProdDataForSyllabus(object dailyLessonStatus)
    {
        ProdData = dailyLessonStatus;
    }
}
