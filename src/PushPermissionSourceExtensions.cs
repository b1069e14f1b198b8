public static partial class PushPermissionSourceExtensions
{
    /// <summary>
    /// Turns a source into the label used in analytics, and unlike the context labels it has no
    /// fallback.
    /// </summary>
    public static string ToAnalyticsString(
        this PushPermissionSource source)
    {
        switch (source)
        {
            case PushPermissionSource.TeacherInvite:
                return "Teacher Invite";
            case PushPermissionSource.DailyLesson:
                return "Daily Lesson";
            case PushPermissionSource.InstrumentSelection:
                return "Instrument Selection";
            case PushPermissionSource.PremiumAd:
                return "Premium Ad";
            case PushPermissionSource.WelcomeBackScreen:
                return "Welcome Back Screen";
            // Any source without a case here throws, with the source's name in the message, so
            // each new enum member needs its own label.
            default:
                throw new System.NotImplementedException(
                    "No Analytics String defined for the Push Permission Source '" + source + "'");
        }
    }
}
