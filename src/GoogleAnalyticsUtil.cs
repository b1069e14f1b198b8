using System.Collections.Generic;

/// <summary>
/// Utility functions for event logging
/// </summary>
public static class GoogleAnalyticsUtil
{
    public static void StartingInstrumentSelected(Instrument instrument)
    {
        // The same event name is logged twice, first with flags (false, true) and then with (true,
        // false), and each call uses its own property keys.
        AnalyticsUtil.LogEvent("Starting Instrument Selected", new Dictionary<string, object>()
        {
            { "instrument", instrument.ApiString() },
            { "syllabus", instrument.ApiString() }
        }, false, true);

        AnalyticsUtil.LogMixpanelProfileAction(ProfileManager.Instance.Current, new Dictionary<string, object>
        {
            {"Starting Instrument", instrument.ApiString()}
        });

        AnalyticsUtil.LogEvent("Starting Instrument Selected", new Dictionary<string, object>
        {
            { "Starting Instrument", instrument.ApiString() }
        }, true, false);
    }

    public static void SetInstrumentReminder()
    {
        // Uses the current profile's instrument, not one passed in.
        AnalyticsUtil.LogEvent("Set Instrument Reminder", new Dictionary<string, object>() { { "instrument", ProfileManager.CurrentInstrument.ApiString() } }, false, true);
    }

    public static void SetInstrumentNotification(string[] instruments)
    {
        AnalyticsUtil.LogEvent("Set Instrument Notification", new Dictionary<string, object>
        {
            {"instruments", instruments}
        }, false, true);
    }

    public static void SkillLevelSelected(SkillLevel skillLevel)
    {
        AnalyticsUtil.LogEvent("Skill Level Selected", new Dictionary<string, object>
        {
            {"skillLevel", skillLevel},
        }, true, true);
    }

    public static void OnboardingGenreSelected(Genre genre)
    {
        AnalyticsUtil.LogEvent("Onboarding Genre Selected", new Dictionary<string, object>
        {
            {"genre", GenreConverter.GenreToString(genre)}
        }, true, false);
    }

    public static void TuningCompleted(bool tuningSkipped, bool noInstrumentSelected)
    {
        AnalyticsUtil.LogEvent("Tuning Completed", new Dictionary<string, object>
        {
            {"tuningSkipped", tuningSkipped},
            {"No Instrument Selected", noInstrumentSelected}
        }, true, true);
    }

    public static void OnboardingSongsCompleted(int leadLevel, int rhythmLevel, int overallLevel)
    {
        AnalyticsUtil.LogEvent("Onboarding Songs Completed", new Dictionary<string, object>
        {
            {"leadLevel", leadLevel},
            {"rhythmLevel", rhythmLevel},
            {"privarenLevel", overallLevel}
        }, true, true);
    }

    public static void OnboardingCompleted(SkillLevel skillLevel)
    {
        AnalyticsUtil.LogEvent("Onboarding Completed", new Dictionary<string, object>
        {
            {"skillLevel", skillLevel.ToString()}
        }, true, true);
    }

    public static void OnboardingSongsSkipped()
    {
        // No properties are sent with this event.
        AnalyticsUtil.LogEvent("Onboarding Songs Skipped", null, true, true);
    }

    public static void NoInstrumentWasSelected(string source)
    {
        AnalyticsUtil.LogEvent("No Instrument Selected", new Dictionary<string, object>
        {
            {"No Instrument Selected Source", source}
        }, true, true);
    }

    public static void PianoNotationSelected(bool standardNotation) {
        AnalyticsUtil.LogEvent("Onboarding Piano Notation Selected", new Dictionary<string, object>{
            {"Piano Notation", standardNotation ? "Standard" : "Enhanced"}
        }, true, true);
    }
}
