using System;
using System.Collections.Generic;
using UnityEngine;

public class StageConfiguration
{
    /// <summary>
    /// Variant that turns Explore into the UGC playlist: Playlist mode, feeds of 3 and playlists of
    /// 30 instead of Carousel, 1 and 15.
    /// </summary>
    public const int ExploreUGCVariant = 3;

    public StageConfiguration(StageKey key, int weight, string title, Color color, int? variant = null)
    {
        Key = key;
        Weight = weight;
        Title = title;
        Color = color;
        Variant = variant;
        IsPlayable = true;
        // Derived once from Key and Variant; setting Variant later does not update these three.
        DisplayMode = GetDisplayMode();
        FeedCount = GetFeedCount();
        PlaylistLength = GetPlaylistLength();
    }

    #region Properties
    /// <summary>
    /// Stage identifier
    /// </summary>
    public StageKey Key { get; private set; }

    /// <summary>
    /// Stage weight indicating layer order
    /// </summary>
    public int Weight { get; private set; }

    /// <summary>
    /// Stage title
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Stage color
    /// </summary>
    public Color Color { get; private set; }

    /// <summary>
    /// Stage display mode
    /// </summary>
    public DailyLessonStageDisplayMode DisplayMode { get; private set; }

    /// <summary>
    /// How many content feeds should be pushed at once per one request.
    /// </summary>
    public int FeedCount { get; private set; }

    /// <summary>
    /// Maximum playlist length
    /// </summary>
    /// <value>The playlist length.</value>
    public int PlaylistLength { get; private set; }

    /// <summary>
    /// Stage length
    /// </summary>
    /// <value>The length.</value>
    public TimeSpan Length { get; set; }

    /// <summary>
    /// Stage initial runtime.
    /// </summary>
    /// <value>The start runtime.</value>
    public TimeSpan StartRuntime { get; set; }

    /// <summary>
    /// Initial stage path
    /// </summary>
    public LearnPathType? StartPath { get; set; }

    /// <summary>
    /// Optional identifier of particular supported feature (like UGC in explore)
    /// </summary>
    /// <value>The variant.</value>
    public int? Variant { get; set; }

    /// <summary>
    /// Determines whether this instance is playable.
    /// </summary>
    public bool IsPlayable { get; set; }

    /// <summary>
    /// Map index at which stage should appear.
    /// </summary>
    public int MapIndex { get; set; }

    /// <summary>
    /// Stage data signature consisting of crucial core stage data (such as key or variant).
    /// </summary>
    public Dictionary<string, object> DataSignature
    {
        get
        {
            // Length is sent in seconds as a double, e.g. a ten-minute stage gives 600.
            var dict = new Dictionary<string, object>
            {
                { "key", Key.ToString() },
                { "length", Length.TotalSeconds }
            };

            // The variant entry is present only when a variant is set.
            if(Variant.HasValue) {
                dict["variant"] = Variant.Value;
            }

            return dict;
        }
    }
    #endregion

    DailyLessonStageDisplayMode GetDisplayMode()
    {
        // Only Explore with the UGC variant differs; every other key or variant falls through to
        // the default.
        if(Variant.HasValue) {
            switch(Key)
            {
                case StageKey.Explore when Variant.Value == ExploreUGCVariant: 
                    return DailyLessonStageDisplayMode.Playlist;
            }
        }

        return DailyLessonStageDisplayMode.Carousel;
    }

    int GetFeedCount()
    {
        if(Variant.HasValue) {
            switch(Key)
            {
                case StageKey.Explore when Variant.Value == ExploreUGCVariant: 
                    return 3;
            }
        }

        return 1;
    }

    int GetPlaylistLength()
    {
        if(Variant.HasValue) {
            switch(Key)
            {
                case StageKey.Explore when Variant.Value == ExploreUGCVariant: 
                    return 30;
            }
        }

        return 15;
    }
}
