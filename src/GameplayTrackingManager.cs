/*
 * Sends analytics events for gameplay recording and for screen interactions. Each recording method
 * packs its arguments, including the song id, into a new property dictionary and logs it under a
 * fixed event name with a timestamp added. Screen interactions go through Analytics.LogScreenEvent
 * instead, with the song id passed as its own argument rather than as a property. The string
 * constants give callers fixed button and source names to pass in.
 */
using System.Collections.Generic;

public static class GameplayTrackingManager
{
    /// <summary>
    /// Fixed button labels, so every caller logs the same spelling for the same button.
    /// </summary>
    public const string ButtonDownload = "Download";
    public const string ButtonShare = "Share";
    public const string ButtonDiscard = "Discard";
    public const string ButtonDiscardNo = "Discard No";
    public const string ButtonDiscardYes = "Discard Yes";
    public const string ButtonWebcam = "Webcam";
    public const string ButtonStart = "Start";
    public const string ButtonStop = "Stop";
    public const string ButtonToggleMirroring = "Toggle Mirroring";
    public const string ButtonToggleAspectRatio = "Toggle Aspect Ratio";
    public const string ButtonBackToMission = "Back To Mission";
    public const string ButtonPlay = "Play";
    public const string ButtonPractice = "Practice";
    public const string ButtonRecord = "Record";
    /// <summary>
    /// Fixed source names that describe the menu, screen or popup an interaction came from.
    /// </summary>
    public const string SourceMGPMRecordingMenu = "MGPM Recording Menu";
    public const string SourceMGPMRetryRecordingMenu = "MGPM Retry Recording Menu";
    public const string SourceSongOverview = "Song Overview";
    public const string SourceRecordingFinishedPopup = "Recording Finished Popup";

    public static void GameplayRecordingStarted(string songId, bool recordUserInput, string webcamMode, bool webcamMirrored)
    {
        // The is_webcam_active property is filled from recordUserInput, so it reports whether user
        // input is being recorded.
        var eventProps =
            new Dictionary<string, object>
            {
                { "is_webcam_active", recordUserInput },
                { "webcam_mode", webcamMode },
                { "webcam_mirrored", webcamMirrored },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Started", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingFailed(string songId, string errorMessage)
    {
        var eventProps =
            new Dictionary<string, object>
            {
                { "error_message", errorMessage },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Failed", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingStopped(string songId, bool webcamVisible, float recordingTimeSec)
    {
        // user_input is filled from webcamVisible, and recording_time is logged in seconds exactly
        // as passed in, without rounding.
        var eventProps =
            new Dictionary<string, object>
            {
                { "user_input", webcamVisible },
                { "recording_time", recordingTimeSec },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Stopped", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingActions(string songId, string actionList)
    {
        var eventProps =
            new Dictionary<string, object>
            {
                { "actions", actionList },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Actions", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingUploaded(string songId, string videoId)
    {
        var eventProps =
            new Dictionary<string, object>
            {
                { "video_id", videoId },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Uploaded", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingMirroringChanged(string songId, bool mirrored)
    {
        var eventProps =
            new Dictionary<string, object>
            {
                { "mirrored", mirrored },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Mirroring Changed", eventProps, addTimestamp: true);
    }

    public static void GameplayRecordingAspectRatioChanged(string songId, float aspectRatio)
    {
        var eventProps =
            new Dictionary<string, object>
            {
                { "aspect_ratio", aspectRatio },
                { "song_id", songId }
            };

        Analytics.LogEvent("Gameplay Recording Aspectratio Changed", eventProps, addTimestamp: true);
    }

    /// <summary>
    /// Reads the song id from the session's RecordedSong, so a null session or a null RecordedSong
    /// throws a NullReferenceException before anything is logged.
    /// </summary>
    public static void MissionGameplayScreenInteraction(string screenName, string source, GameplayRecordingSession gameplayController)
    {
        ScreenInteraction(screenName, source, gameplayController.RecordedSong.SongId);
    }

    public static void ScreenInteraction(string screenName, string source, string songId, string context = null)
    {
        // context is always added, holding null when the caller omits it, so every screen event
        // carries both source and context keys.
        var eventProps =
            new Dictionary<string, object>
            {
                { "source", source },
                { "context", context }
            };
        Analytics.LogScreenEvent(screenName, songId, eventProps);
    }
}
