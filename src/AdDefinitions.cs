using System;
using System.Collections.Generic;

/// <summary>
/// Parsed ad content for one instrument: ad definitions, named ad sets of ad ids, and lessons.
/// </summary>
public class AdDefinitions : IDisposable
{
    public AdDefinitions()
    {
        AdSets = new Dictionary<string, List<string>>();
        Ads = new List<AdContent>();
        Lessons = new List<AdLesson>();
    }

    /// <summary>Dictionary of ad sets. The key is adset name and value is list of ad IDs</summary>
    public Dictionary<string, List<string>> AdSets { get; set; }

    /// <summary>A list of ad definitions.</summary>
    public List<AdContent> Ads { get; set; }

    /// <summary>A list of lessons</summary>
    public List<AdLesson> Lessons { get; set; }

    /// <summary>
    /// Releases each ad and empties the list. AdSets and Lessons are left as they are.
    /// </summary>
    public void Dispose()
    {
        foreach (var ad in Ads)
        {
            ad.UnloadAssets();
        }
        Ads.Clear();
    }
}
