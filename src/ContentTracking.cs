using System.Collections.Generic;

/// <summary>
/// Reports to analytics when a piece of content (in one of its variants) comes on screen and when it
/// leaves it. Written from its callers (the daily goal popup).
/// </summary>
public static class ContentTracking
{
    public static void OnContentShown(ContentId content, int variant, Dictionary<string, object> attributes)
    {
        AnalyticsService.LogEvent("Content Shown", "Content", WithContent(content, variant, attributes), true, false);
    }

    public static void OnContentHidden(ContentId content, int variant)
    {
        AnalyticsService.LogEvent("Content Hidden", "Content", WithContent(content, variant, null), true, false);
    }

    private static Dictionary<string, object> WithContent(ContentId content, int variant, Dictionary<string, object> attributes)
    {
        var all = attributes == null ? new Dictionary<string, object>() : new Dictionary<string, object>(attributes);
        all["Content"] = content.ToString();
        all["Variant"] = variant;
        return all;
    }
}
