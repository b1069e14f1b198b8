using System.Collections.Generic;

/// <summary>The analytics events of transcribing YouTube videos.</summary>
public static class YouTubeAnalyticsController
{
    /// <summary>The player chose how a video is transcribed.</summary>
    public static void SelectTranscriptionLevel(string videoId, string title)
    {
        Analytics.LogEvent("YouTube Transcription Level Selected", new Dictionary<string, object>
        {
            { "Video Id", videoId },
            { "Video Title", title }
        });
    }
}
