/// <summary>How a daily lesson stage is shown: as usual (None) or as one unit, whose skipping ignores the quota.</summary>
public enum DailyLessonDisplayMode
{
    None,
    Unit,
}
