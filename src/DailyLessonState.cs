/// <summary>
/// The steps of a daily lesson, in the order the lesson goes through them (DailyLesson.State): the
/// pages compare them by order, e.g. the back button works up to Loading and from End on.
/// </summary>
public enum DailyLessonState
{
    Idle,
    Setup,
    Intro,
    Loading,
    Start,
    StageIntro,
    StagePlay,
    StageConclusion,
    StageEnd,
    PathSelection,
    End,
    Summary,
    Rating,
    ReminderScheduling,
    Done,
}
