/// <summary>
/// Where a push-notification prompt is asked from (PushNotificationsManager's prompt context): any
/// place, a premium ad, the syllabus loading page, a teacher invite or the welcome-back screen.
/// </summary>
public enum JcZQHMf
{
    Any,
    PremiumAd,
    SyllabusLoadingMenuPage,
    TeacherInvite,
    WelcomeBackScreen
}
