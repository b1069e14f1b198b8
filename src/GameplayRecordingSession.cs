using UnityEngine;

/// <summary>
/// Holds track of the recording status, duration and when user pressed play.
/// The idea is to there should be only GameplayRecordingSession instead of having
/// some of this in GameplayRecorder
/// </summary>
public class GameplayRecordingSession
{
    public readonly Song RecordedSong;

    /// <summary>
    /// Both times come from Time.time, so they are in seconds since the game started.
    /// </summary>
    public float? StartRecordingTime = null;
    public float? EndRecordingTime = null;
    public string WebCamMode = null;
    public bool IsWebCamMirrored = false;

    public bool IsWebCamActive = true;

    /// <summary>
    /// Defaults to true, so a stop counts as user-initiated unless the recorder clears this flag
    /// first.
    /// </summary>
    public bool WasStoppedByUserInput = true;
    public float? RecordingTime
    {
        get
        {
            if (!StartRecordingTime.HasValue || !EndRecordingTime.HasValue)
            {
                return null;
            }
            // Example: a start at 12.5 and an end at 80.0 give a recording time of 67.5 seconds.
            return EndRecordingTime.Value - StartRecordingTime.Value;
        }
    }

    public GameplayRecordingSession(Song recordedSong = null)
    {
        RecordedSong = recordedSong;
    }

    public void RecordStart()
    {
        StartRecordingTime = Time.time;
        // RecordedSong must not be null here and in the other logging calls, even though the
        // constructor allows null.
        GameplayTrackingManager.GameplayRecordingStarted(RecordedSong.SongId, IsWebCamActive, WebCamMode, IsWebCamMirrored);
    }

    public void RecordEnd()
    {
        EndRecordingTime = Time.time;

        // If RecordStart never ran, there is no start time, so the end is stored but not logged.
        if (RecordingTime.HasValue)
        {
            GameplayTrackingManager.GameplayRecordingStopped(RecordedSong.SongId, WasStoppedByUserInput, RecordingTime.Value);
        }
    }

    public void RecordingDidFail(string errorMessage)
    {
        GameplayTrackingManager.GameplayRecordingFailed(RecordedSong.SongId, errorMessage);
    }

    /// <summary>
    /// The activity is the share target the video was sent to, as the share sheet reports it.
    /// </summary>
    public void MarkAsSentToSocial(string activity)
    {
        GameplayTrackingManager.GameplayRecordingActions(RecordedSong.SongId, activity);
    }

    public void RecordingDidUpload(string videoId)
    {
        GameplayTrackingManager.GameplayRecordingUploaded(RecordedSong.SongId, videoId);
    }
}
