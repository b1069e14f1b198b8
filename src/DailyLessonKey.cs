/// <summary>
/// The stages of a daily lesson: a warm-up on songs already played, the syllabus's new content (Learn,
/// where the player can choose a path) and songs that still miss gold stars (Explore).
/// </summary>
public enum DailyLessonKey
{
    WarmUp,
    Learn,
    Explore,
}
