/// <summary>
/// Onboarding steps reported by the pages. TaskSelectionSkipped: the learner chose a genre's song
/// instead of a task, reported to analytics with the genre.
/// </summary>
public static class OnboardingController
{
    public static void TaskSelectionSkipped(Genre genre)
    {
        AnalyticsUtil.TrackEvent("Onboarding Task Selection Skipped", "Onboarding", genre.ToString());
    }
}
