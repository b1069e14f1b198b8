/// <summary>
/// Enumerations for lesson stage kinds, lesson flow states from Setup to Done, and screen kinds,
/// with PremiumAd pinned at zero.
/// </summary>
public enum StageType { WarmUp, Revision, NewContent, Bonus }

public enum LessonState
{
    Setup,
    Loading,
    Start,
    StageIntro,
    StagePlay,
    StageConclusion,
    StageEnd,
    PathSelection,
    End,
    Rating,
    ReminderScheduling,
    Done,
}

public enum ScreenType
{
    PremiumAd = 0,
    WelcomeBackScreen,
    InstrumentSelection,
    TeacherInvite,
    DailyLesson
}
