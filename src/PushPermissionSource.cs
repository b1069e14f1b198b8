/// <summary>
/// The screen from which the game asks for push notification permission.
/// </summary>
public enum PushPermissionSource
{
    InstrumentSelection,
    DailyLesson,
    PremiumAd,
    TeacherInvite,
    WelcomeBackScreen,
    Any,
    SyllabusLoadingMenuPage,
}
