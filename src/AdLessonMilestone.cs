// Milestones of the free ad lessons that are reported once reached (Analytics.TrackAdMilestone): the first and
// the fourth ad of the first lesson.
public enum AdLessonMilestone
{
    L1AD1,
    L1AD4
}
