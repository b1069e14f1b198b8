/*
 * Turns user actions around collections, song search, song details, playback, the editor,
 * importing and YouTube selection into named analytics events. Each event is built from a fresh
 * property dictionary and sent through AnalyticsManager.SendEvent, and some are also sent through
 * SendFBEvent. The class holds no state of its own. A few methods read global state at call time:
 * DailyLessonManager.IsUserInActiveLesson adds a "Source" tag,
 * ScoringHandler.Instance.CurrentSongRecords supplies the finish score, and
 * SessionMetrics.GetMenuPlayedFrom fills "from_menu". Event names and keys are string literals
 * repeated in each method, and several methods differ only in these literals or in the flags
 * passed after the dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public static class SongAnalytics
{
    /// <summary>
    /// Builds one dictionary and hands that same instance to SendEvent, with false as its third
    /// argument, and to SendFBEvent, both under the same event name.
    /// </summary>
    public static void OpenCollection(SongCollection collection)
    {
        var props = new Dictionary<string, object>
        {
            { "Collection ID", collection.Id },
            { "Collection Title", collection.Title }
        };

        AnalyticsManager.SendEvent
        (
            "Collection Opened",
            props,
            false
        );

        AnalyticsManager.SendFBEvent
        (
            "Collection Opened",
            props
        );
    }

    /// <summary>
    /// Uses the unprefixed keys "ID" and "Title", unlike OpenCollection; UpdateCollection sends the
    /// identical keys under a different event name.
    /// </summary>
    public static void SaveNewCollection(SongCollection collection)
    {
        var props = new Dictionary<string, object>
        {
            { "ID", collection.Id },
            { "Title", collection.Title }
        };

        AnalyticsManager.SendEvent
        (
            "Collection Saved new",
            props
        );
    }

    public static void UpdateCollection(SongCollection collection)
    {
        var props = new Dictionary<string, object>
        {
            { "ID", collection.Id },
            { "Title", collection.Title }
        };

        AnalyticsManager.SendEvent
        (
            "Collection Updated",
            props
        );
    }

    /// <summary>
    /// Stores the SongsPage value itself, not a string, under the "Title" key.
    /// </summary>
    public static void OpenSongsPage(SongsPage page)
    {
        var props = new Dictionary<string, object>
        {
            { "Title", page }
        };

        AnalyticsManager.SendEvent("Songs Page Accessed", properties: props);
    }

    public static void SearchSongs(string searchString, string songTypeFilters, string backingTrackFilters, int? levelMin, int? levelMax, int? rating)
    {
        // The three filter strings are always present, even when null or empty.
        var props = new Dictionary<string, object>
        {
            { "Songs Searched String", searchString },
            { "Song Type Filters", songTypeFilters },
            { "Backing Track Filters", backingTrackFilters },
        };

        // Numeric filters are added only when supplied, so a missing one leaves its key out
        // instead of sending null; levelMin 2, levelMax null and rating 4 yield five keys.
        if (levelMin != null)
        {
            props.Add("Level Filter Min", levelMin.Value);
        }
        if (levelMax != null)
        {
            props.Add("Level Filter Max", levelMax.Value);
        }
        if (rating != null)
        {
            props.Add("Rating", rating.Value);
        }

        AnalyticsManager.SendEvent("Songs Searched", properties: props, SendSessionData: false);
    }

    /// <summary>
    /// Sends resultCount as given, with no capping or formatting.
    /// </summary>
    public static void SearchSongsResults(string searchString, int resultCount)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Results String", searchString },
            { "Song Results Results", resultCount },
        };

        AnalyticsManager.SendEvent("Song Search Results", properties: props);
    }

    /// <summary>
    /// SendEvent gets the full six-key dictionary under "Song Details Opened", while SendFBEvent
    /// gets a separate two-key dictionary under the shorter name "Song Details", with the source
    /// under "Source" instead of "Song Details Source".
    /// </summary>
    public static void OpenSongDetails(SongEntry song, string source)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Details ID", song.SongId },
            { "Song Details Title", song.Title },
            { "Song Details Artist", song.Artist },
            { "Song Details Owner ID", song.OwnerUserId },
            { "Song Details Source", source },
            { "Song Details Collection ID", song.CollectionId }
        };

        AnalyticsManager.SendEvent
        (
            "Song Details Opened",
            props,
            false
        );

        AnalyticsManager.SendFBEvent
        (
            "Song Details",
            new Dictionary<string, object>
            {
                { "Song Details ID", song.SongId },
                { "Source", source }
            }
        );
    }

    /// <summary>
    /// Calls both helpers in this order, so one play start emits two "Song Play Started" events
    /// that differ in their property sets and in the flags passed after the dictionary.
    /// </summary>
    public static void StartSong(SongEntry song, int? part, bool practiceMode)
    {
        PlaySongStart(song, part, practiceMode);
        StartSongPlay(song, part, practiceMode);
    }

    /// <summary>
    /// Encodes the part as a boolean "All Parts" that is true when part is null, plus a numeric
    /// "Part" key added only for a specific part. It also includes the licence flag and sends with
    /// true, false.
    /// </summary>
    private static void PlaySongStart(SongEntry song, int? part, bool practiceMode)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Play Start ID", song.SongId },
            { "Song Play Start Title", song.Title },
            { "Song Play Start Artist", song.Artist },
            { "Song Play Start Owner ID", song.OwnerUserId },
            { "Song Play Start All Parts", part == null },
            { "Song Play Start Practice Mode", practiceMode },
            { "Song Play Start Collection ID", song.CollectionId },
            { "Song Play Start Type", (int) song.Type },
            { "Is Licensed Song", song.SongMeta.IsLicensed }
        };

        if (part != null)
        {
            props.Add("Song Play Start Part", part.Value);
        }

        // The "Source" tag is read from the lesson state at the moment of the call, not stored
        // with the song.
        if (DailyLessonManager.IsUserInActiveLesson.Value)
        {
            props.Add("Source", "Daily Lesson");
        }
        AnalyticsManager.SendEvent("Song Play Started", props, true, false);
    }

    /// <summary>
    /// Encodes the part as a single string instead: null gives "All" and part 2 gives "2". There is
    /// no licence flag, and only false follows the dictionary.
    /// </summary>
    private static void StartSongPlay(SongEntry song, int? part, bool practiceMode)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Play Start ID", song.SongId },
            { "Song Play Start Title", song.Title },
            { "Song Play Start Artist", song.Artist },
            { "Song Play Start Owner ID", song.OwnerUserId },
            { "Song Play Start Part", part == null ? "All" : part.ToString() },
            { "Song Play Start Practice Mode", practiceMode },
            { "Song Play Start Collection ID", song.CollectionId },
            { "Song Play Start Type", (int) song.Type }
        };

        if (DailyLessonManager.IsUserInActiveLesson.Value)
        {
            props.Add("Source", "Daily Lesson");
        }
        AnalyticsManager.SendEvent("Song Play Started", props, false);
    }

    public static void FinishSong(SongEntry song)
    {
        // Both values come from the scoring handler's current records at call time, so they
        // reflect whatever those records hold when this runs.
        int stars = ScoringHandler.Instance.CurrentSongRecords.Sum(r => r.StarCount);
        // TrueForAll is true for an empty list, so with no records this reports 0 stars and
        // success true; records of 2 and 3 stars with one failed part give 5 and false.
        bool wasSuccessful = ScoringHandler.Instance.CurrentSongRecords.TrueForAll(r => r.PartFinishedSuccessfully);

        // Keys here mix prefixes: "Song ID" and "Song Type" lack the "Song Play Finished" prefix
        // that the other keys carry.
        var props = new Dictionary<string, object>
        {
            { "Song ID", song.SongId },
            { "Song Play Finished Title", song.Title },
            { "Song Play Finished Artist", song.Artist },
            { "Song Play Finished Owner ID", song.OwnerUserId },
            { "Song Play Finished Stars", stars },
            { "Song Play Finished Collection ID", song.CollectionId },
            { "Song Type", (int) song.Type },
            { "Song Play Finished Success", wasSuccessful },
            { "Is Licensed Song", song.SongMeta.IsLicensed },
        };
        if (DailyLessonManager.IsUserInActiveLesson.Value)
        {
            props.Add("Source", "Daily Lesson");
        }
        AnalyticsManager.SendEvent("Song Play Finished", props, true, false);
    }

    /// <summary>
    /// Repeats FinishSong's score calculation but uses fully prefixed keys, omits the licence flag
    /// and passes only false after the dictionary. The event name is the same "Song Play Finished",
    /// and SendFBEvent is not called.
    /// </summary>
    public static void FBFinishSong(SongEntry song)
    {
        int stars = ScoringHandler.Instance.CurrentSongRecords.Sum(r => r.StarCount);
        bool wasSuccessful = ScoringHandler.Instance.CurrentSongRecords.TrueForAll(r => r.PartFinishedSuccessfully);

        var props = new Dictionary<string, object>
        {
            { "Song Play Finished ID", song.SongId },
            { "Song Play Finished Title", song.Title },
            { "Song Play Finished Artist", song.Artist },
            { "Song Play Finished Owner ID", song.OwnerUserId },
            { "Song Play Finished Stars", stars },
            { "Song Play Finished Collection ID", song.CollectionId },
            { "Song Play Finished Type", (int) song.Type },
            { "Song Play Finished Success", wasSuccessful }
        };
        if (DailyLessonManager.IsUserInActiveLesson.Value)
        {
            props.Add("Source", "Daily Lesson");
        }

        AnalyticsManager.SendEvent("Song Play Finished", props, false);
    }

    /// <summary>
    /// Uses short unprefixed keys and the sender's default flags through the named properties
    /// argument.
    /// </summary>
    public static void PracticeModeAccessed(SongEntry song)
    {
        var props = new Dictionary<string, object>
        {
            { "ID", song.SongId },
            { "Title", song.Title },
            { "Artist", song.Artist },
            { "Owner ID", song.OwnerUserId },
            { "Collection ID", song.CollectionId },
            { "Song Type", (int) song.Type },
            { "Is Licensed Song", song.SongMeta.IsLicensed }
        };

        AnalyticsManager.SendEvent("Song Practice Mode Accessed", properties: props);
    }

    /// <summary>
    /// Passes null instead of a dictionary; the FB event name drops the "Click" suffix.
    /// </summary>
    public static void SongImportClick()
    {
        AnalyticsManager.SendEvent("Song Import Click", null, false);
        AnalyticsManager.SendFBEvent("Song Import");
    }

    public static void SongImportTrackClicked()
    {
        AnalyticsManager.SendEvent("Song Import Track Select Click", null, false);
        AnalyticsManager.SendFBEvent("Song Import Track Select");
    }

    /// <summary>
    /// The full song detail goes to SendEvent, while the FB event carries only the song id under
    /// the snake_case key "song_id".
    /// </summary>
    public static void SongEditClicked(SongEntry song)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Edit ID", song.SongId },
            { "Song Edit Title", song.Title },
            { "Song Edit Artist", song.Artist },
            { "Song Edit Owner ID", song.OwnerUserId },
            { "Song Edit Type", (int) song.Type }
        };

        AnalyticsManager.SendEvent("Song Edit Click", props, false);
        AnalyticsManager.SendFBEvent("Song Edit", new Dictionary<string, object>
        {
            { "song_id", song.SongId }
        });
    }

    /// <summary>
    /// Same split as SongEditClicked: full detail to SendEvent, only "song_id" to the FB event.
    /// </summary>
    public static void SongCopyCreateClicked(SongEntry song)
    {
        var props = new Dictionary<string, object>
        {
            { "Song Copy ID", song.SongId },
            { "Song Copy Title", song.Title },
            { "Song Copy Artist", song.Artist },
            { "Song Copy Owner ID", song.OwnerUserId },
            { "Song Copy Type", (int) song.Type }
        };

        AnalyticsManager.SendEvent("Song Create Copy Click", props, false);
        AnalyticsManager.SendFBEvent("Song Create Copy", new Dictionary<string, object>
        {
            { "song_id", song.SongId }
        });
    }

    /// <summary>
    /// The menu is read from SessionMetrics at call time and is sent only with the FB event;
    /// SendEvent gets null.
    /// </summary>
    public static void SongCreateClicked()
    {
        AnalyticsManager.SendEvent("Song Create Click", null, false);
        AnalyticsManager.SendFBEvent("Song Create", new Dictionary<string, object>
        {
            { "from_menu", SessionMetrics.GetMenuPlayedFrom() }
        });
    }

    /// <summary>
    /// Sends the same "Song Create Click" SendEvent as SongCreateClicked, so the banner entry point
    /// is told apart only by the FB event name.
    /// </summary>
    public static void SongCreateBannerClicked()
    {
        AnalyticsManager.SendEvent("Song Create Click", null, false);
        AnalyticsManager.SendFBEvent("Song Create Banner", new Dictionary<string, object>
        {
            { "from_menu", SessionMetrics.GetMenuPlayedFrom() }
        });
    }

    /// <summary>
    /// The caller's dictionary is forwarded as is; SongSaveClicked and SongSaveUpdateClicked follow
    /// the same pattern with their own event names.
    /// </summary>
    public static void SongEditorSaveClicked(Dictionary<string, object> properties)
    {
        AnalyticsManager.SendEvent("Song Editor Save Click", properties, false);
        AnalyticsManager.SendFBEvent("Song Editor");
    }

    /// <summary>
    /// Uses a snake_case event name and key with the true, false flags, unlike the other save
    /// events.
    /// </summary>
    public static void SongCommunityEditSaveClicked(SongEntry song)
    {
        AnalyticsManager.SendEvent("song_community_edit_save", new Dictionary<string, object>
        {
            { "song_id", song.SongId }
        }, true, false);
        AnalyticsManager.SendFBEvent("Song Community Edit Save");
    }

    public static void SongSaveClicked(Dictionary<string, object> properties)
    {
        AnalyticsManager.SendEvent("Song Save Click", properties, false);
        AnalyticsManager.SendFBEvent("Song Save");
    }

    public static void SongSaveUpdateClicked(Dictionary<string, object> properties)
    {
        AnalyticsManager.SendEvent("Song Save Update Click", properties, false);
        AnalyticsManager.SendFBEvent("Song Save Update");
    }

    /// <summary>
    /// Sends only the domain string and uses the sender's default flags.
    /// </summary>
    public static void SongNewBackingTrack(string domain)
    {
        AnalyticsManager.SendEvent("Song New Backing Track", new Dictionary<string, object>
        {
            { "Song New Backing Track Domain", domain }
        });
    }

    /// <summary>
    /// Sends the bare event name, relying on the sender's default properties and flags;
    /// TranscriptionComplete does the same.
    /// </summary>
    public static void OpenSongAlignment()
    {
        AnalyticsManager.SendEvent("Song Alignment");
    }

    /// <summary>
    /// Records the menu the selection came from, along with the video id and title.
    /// </summary>
    public static void YouTubeVideoSelected(string videoId, string title)
    {
        var props = new Dictionary<string, object>
        {
            { "from_menu", SessionMetrics.GetMenuPlayedFrom() },
            { "video_id", videoId },
            { "video_title", title }
        };

        AnalyticsManager.SendEvent("youtube_video_selected", props, true, false);
    }

    /// <summary>
    /// Carries the same video fields as YouTubeVideoSelected but no "from_menu" entry.
    /// </summary>
    public static void LibraryConfirmationPassed(string videoId, string title)
    {
        var props = new Dictionary<string, object>
        {
            { "video_id", videoId },
            { "video_title", title }
        };

        AnalyticsManager.SendEvent("library_confirmation_passed", props, true, false);
    }

    public static void TranscriptionComplete()
    {
        AnalyticsManager.SendEvent("transcription_complete");
    }

    /// <summary>
    /// Passes an empty dictionary rather than null; SongSelectionScreenAccess does the same.
    /// </summary>
    public static void SongsGuideEntered()
    {
        AnalyticsManager.SendEvent("songs_guide_entered", new Dictionary<string, object>(), true, false);
    }

    public static void SongSelectionScreenAccess()
    {
        AnalyticsManager.SendEvent("Song Selection Screen Accessed", new Dictionary<string, object>(), true, false);
    }
}
