/*
 * Converts string-keyed values to object-keyed ones and forwards events and player properties to
 * AnalyticsService. TrackEvent adds a non-empty label under "Label", LogEvent passes its arguments
 * through, and both property methods write under the profile's Id, skipping null input.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The onboarding and registration analytics calls in their string-keyed form, handed on to
/// AnalyticsService (an empty label is not sent).
/// </summary>
public static class AnalyticsUtil
{
    public static void TrackEvent(string eventName, string category, string label = "", Dictionary<string, string> properties = null, bool toFirstOutlet = true, bool toSecondOutlet = true)
    {
        // The copy keeps the caller's dictionary unchanged when Label is added. With null
        // properties, label "Intro" gives {"Label": "Intro"}, while an empty label sends null
        // attributes.
        var attributes = properties == null ? null : properties.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
        if (!string.IsNullOrEmpty(label))
        {
            attributes = attributes ?? new Dictionary<string, object>();
            // A "Label" key already in properties is overwritten.
            attributes["Label"] = label;
        }

        AnalyticsService.LogEvent(eventName, category, attributes, toFirstOutlet, toSecondOutlet);
    }

    public static void LogEvent(string eventName, Dictionary<string, object> attributes, bool toFirstOutlet, bool toSecondOutlet)
    {
        AnalyticsService.LogEvent(eventName, attributes, toFirstOutlet, toSecondOutlet);
    }

    /// <summary>Sets properties of the given player (no-op without a profile).</summary>
    public static void SetPeopleProperties(Profile profile, Dictionary<string, string> properties)
    {
        if (profile == null || properties == null)
        {
            return;
        }

        // Values are stored as objects and merged into the properties set earlier for this Id.
        AnalyticsService.SetUserProperties(profile.Id, properties.ToDictionary(kv => kv.Key, kv => (object)kv.Value));
    }

    public static void LogMixpanelProfileAction(Profile profile, Dictionary<string, object> properties)
    {
        if (profile == null || properties == null)
        {
            return;
        }

        AnalyticsService.SetUserProperties(profile.Id, properties);
    }
}
