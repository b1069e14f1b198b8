using System.Collections.Generic;

/// <summary>
/// The reminder to play the instrument the player picked in the onboarding. OnPushPermissionGranted:
/// push notifications were allowed when asked for this reminder, so the reminder is set; it is
/// recorded as "Set Instrument Reminder" with the current instrument (the event the game's analytics
/// helpers name for it).
/// </summary>
public static class InstrumentReminder
{
    public static void OnPushPermissionGranted()
    {
        AnalyticsUtil.LogEvent("Set Instrument Reminder", new Dictionary<string, object>() { { "instrument", ProfileManager.CurrentInstrument.ApiString() } }, false, true);
    }
}
