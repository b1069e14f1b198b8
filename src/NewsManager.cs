using System;

/// <summary>
/// Keeps track of where and when the player last looked at the news entry, so the news badge can
/// tell whether there is something unseen.
/// </summary>
public static class NewsManager
{
    public static string LastCheckedFrom { get; private set; }

    public static DateTime LastChecked { get; private set; }

    /// <summary>Called by a page that shows the news entry whenever it opens.</summary>
    public static void UpdateNewsStatus(string source)
    {
        LastCheckedFrom = source;
        LastChecked = DateTime.Now;
    }
}
