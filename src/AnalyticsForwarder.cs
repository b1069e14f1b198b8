using System.Collections.Generic;

/// <summary>
/// Hands the home screen's taps on to the analytics service, to both outlets.
/// </summary>
public static class AnalyticsForwarder
{
    public static void SendSmartLinkTapEvent(string eventName)
    {
        AnalyticsService.LogEvent(eventName, null, true, true);
    }

    /// <summary>A button press: the event is named after the button's label.</summary>
    public static void SendButtonPressEvent(string buttonLabel, Dictionary<string, object> attributes)
    {
        AnalyticsService.LogEvent(buttonLabel, attributes, true, true);
    }
}
