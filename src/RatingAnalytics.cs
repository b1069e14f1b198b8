/// <summary>
/// Analytics per rateable type. Types without a branch only log, but building that log message
/// calls GetRateableType, which throws for classes it cannot map.
/// </summary>
public static class RatingAnalytics
{
    /// <summary>
    /// Songs and tasks each send two events: a TrackEvent with spaced keys and a TrackCustomEvent
    /// with snake_case keys. Missions send only the custom event. Daily lessons reach the fallback
    /// and only log.
    /// </summary>
    public static void SendClickedEvent(IRateable rateable, string source)
    {
        // Each branch has its parameter typed to the class it handles, and the last one accepts
        // any IRateable. Songs read their average from SongMeta, while missions and tasks read it
        // from MetaData. The song branch reads the same average twice and formats it two ways: as
        // a raw float for the TrackEvent and rounded to one decimal for the custom event. The
        // source string appears under different keys in each event, "Rating Accessed" in the first
        // and "source" in the second, so a report joining the two must map one key to the other.
        TypeHelpers.Match(rateable,
                      (Song song) =>
                      {
                          // Song type is sent as the enum's integer value, so reordering that enum
                          // changes the reported numbers. The average here is an unformatted
                          // float, such as "4.26".
                          AnalyticsUtil.TrackEvent("Rating Clicked", "Song", string.Empty,
                              new System.Collections.Generic.Dictionary<string, string>()
                              {
                                {
                                    "Rating Accessed",
                                    source
                                },
                                {
                                    "Rating Song ID",
                                    song.SongId
                                },
                                {
                                    "Rating Song Title",
                                    song.Title
                                },
                                {
                                    "Rating Song Type",
                                    ((int) song.Type).ToString()
                                },
                                {
                                    "Rating Song Average",
                                    song.SongMeta.AverageRating.Value.ToString()
                                }
                              }, false, true);
                          // The "0.0" format rounds to one decimal, e.g. 4.26 becomes "4.3" and
                          // 3.96 becomes "4.0". ToString uses the current culture, so the
                          // separator may be a comma.
                          Analytics.TrackEvent("Rating", new System.Collections.Generic.Dictionary<string, string>()
                              {
                                  {
                                      "source",
                                      source
                                  },
                                  {
                                      "song_id",
                                      song.SongId
                                  },
                                  {
                                      "rating_average",
                                      song.SongMeta.AverageRating.Value.ToString("0.0")
                                  }
                              }, true, false);
                      },
                      (Mission mission) =>
                      {
                          // Missions have no TrackEvent on click, only this custom event.
                          Analytics.TrackEvent("Mission Rating", new System.Collections.Generic.Dictionary<string, string>()
                              {
                                  {
                                      "source",
                                      source
                                  },
                                  {
                                      "mission_id",
                                      mission.Id
                                  },
                                  {
                                      "rating_average",
                                      mission.MetaData.AverageRating.Value.ToString("0.0")
                                  }
                              }, true, false);
                      },
                      (Task task) =>
                      {
                          // Task events use the category "Rating" rather than "Task", as the task
                          // cancel and submit events also do. Unlike the song click event, this
                          // one carries no id; the task id goes only into the custom event below.
                          // The task type is sent as its own string, not as an integer like the
                          // song type, so reordering an enum does not change these values. The
                          // last two flags match the song click event, so both types reach the
                          // same destinations.
                          AnalyticsUtil.TrackEvent("Task Rating Clicked", "Rating", string.Empty,
                              new System.Collections.Generic.Dictionary<string, string>()
                              {
                                {
                                    "Task Rating Source",
                                    source
                                },
                                {
                                    "Task Rating Task Title",
                                    task.Title
                                },
                                {
                                    "Task Rating Task Type",
                                    task.Type
                                },
                                {
                                    "Task Rating Average",
                                    task.MetaData.AverageRating.ToString()
                                }
                              }, false, true);
                          // The shape matches the song and mission custom events: source, an id
                          // and a rounded average under the same snake_case keys, with only the id
                          // key and the event name differing. With the "0.0" format, an average of
                          // 2.04 is sent as "2.0" and 4.95 as "4.9" or "5.0", depending on how the
                          // float rounds. The snake_case names are kept apart from the spaced keys
                          // above, so renaming one set leaves the other unchanged.
                          Analytics.TrackEvent("Task Rating", new System.Collections.Generic.Dictionary<string, string>()
                              {
                                  {
                                      "source",
                                      source
                                  },
                                  {
                                      "task_id",
                                      task.Id
                                  },
                                  {
                                      "rating_average",
                                      task.MetaData.AverageRating.Value.ToString("0.0")
                                  }
                              }, true, false);
                      },
                      (IRateable other) => UnityEngine.Debug.LogFormat("[RatingAnalytics] Unable to send 'clicked' event for rateable type '{0}'", other.GetRateableType()));
    }

    /// <summary>
    /// Daily lessons reach the fallback here, so no cancel event is sent for them.
    /// </summary>
    public static void SendCancelledEvent(IRateable rateable)
    {
        // Cancel events send no property dictionary, so neither the source nor any id is recorded,
        // only the event name and category. The categories follow the click events: "Song" for
        // songs, "Mission" for missions and "Rating" for tasks. The song call passes true for its
        // last flag while missions and tasks pass false, so song cancels go to one more
        // destination than the other two. Any rateable outside these three classes reaches the
        // logging fallback.
        TypeHelpers.Match(rateable,
                      (Song song) => AnalyticsUtil.TrackEvent("Rating Cancelled", "Song", string.Empty, null, true, true),
                      (Mission mission) => AnalyticsUtil.TrackEvent("Mission Rating Cancelled", "Mission", string.Empty, null, true, false),
                      (Task task) => AnalyticsUtil.TrackEvent("Task Rating Cancelled", "Rating", string.Empty, null, true, false),
                      (IRateable other) => UnityEngine.Debug.LogFormat("[RatingAnalytics] Unable to send 'cancelled' event for rateable type '{0}'", other.GetRateableType()));
    }

    /// <summary>
    /// Daily lessons are reported only on submit. The comments string is passed through unchanged.
    /// </summary>
    public static void SendSubmittedEvent(IRateable rateable, int stars, string comments)
    {
        // Stars are sent with ToString without any range check here, so a value of 0 is reported
        // as "0" just like a real score. Every branch passes true for both flags. The song
        // submission identifies the song only by title and integer type, with no song id, and the
        // mission submission sends only the title. The daily lesson branch is the only one that
        // reads ExpectedLength, so a blueprint without a duration set is only a concern on this
        // path. Comments are stored under a type-specific key such as "Mission Rating Comments".
        TypeHelpers.Match(rateable,
            (Song song) =>
            AnalyticsUtil.TrackEvent("Rating Submitted", "Song", string.Empty,
                new System.Collections.Generic.Dictionary<string, string>()
            {
                {
                    "Rating Stars",
                    stars.ToString()
                },
                {
                    "Rating Comments",
                    comments
                },
                {
                    "Rating Song Title",
                    song.Title
                },
                {
                    "Rating Song Type",
                    ((int) song.Type).ToString()
                }
            }, true, true),
            (Mission mission) =>
            AnalyticsUtil.TrackEvent("Mission Rating Submitted", "Mission", string.Empty,
                new System.Collections.Generic.Dictionary<string, string>()
            {
                {
                    "Mission Rating Stars",
                    stars.ToString()
                },
                {
                    "Mission Rating Comments",
                    comments
                },
                {
                    "Mission Rating Mission Title",
                    mission.Title
                }
            }, true, true),
            (Task task) =>
            AnalyticsUtil.TrackEvent("Task Rating Submitted", "Rating", string.Empty,
                new System.Collections.Generic.Dictionary<string, string>()
            {
                {
                    "Task Rating Stars",
                    stars.ToString()
                },
                {
                    "Task Rating Comments",
                    comments
                },
                {
                    "Task Rating Task Title",
                    task.Title
                },
                {
                    "Task Rating Task Type",
                    task.Type
                }
            }, true, true),
            (DailyLessonBlueprint daily) =>
            {
                // Duration is the total minutes as an unformatted double, e.g. 15 minutes gives
                // "15" and 90 seconds gives "1.5".
                AnalyticsUtil.TrackEvent("Daily Lesson Rating Submitted", "Rating", string.Empty, new System.Collections.Generic.Dictionary<string, string>()
                   {
                       {
                           "Daily Lesson Rating Stars",
                           stars.ToString()
                       },
                       {
                           "Daily Lesson Rating Comments",
                           comments
                       },
                       {
                           "Daily Lesson Duration",
                           daily.ExpectedLength.Value.TotalMinutes.ToString()
                       }
                   }, true, true);
            },
            (IRateable other) => UnityEngine.Debug.LogFormat("[RatingAnalytics] Unable to send 'submitted' event for rateable type '{0}'", other.GetRateableType()));
    }
}
