/// <summary>
/// Where a push-notification prompt is asked from (PushNotificationsManager's prompt context): any
/// place, a premium ad, the syllabus loading page or a teacher invite.
/// </summary>
public enum JcZQHMf
{
    Any,
    PremiumAd,
    SyllabusLoadingMenuPage,
    TeacherInvite
}
