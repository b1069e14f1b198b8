using System;

/// <summary>
/// Holds the original and trimmed video paths of a segment and its trim range.
/// </summary>
public class SegmentTrimInfo
{
    /// <summary>
    /// The original video path
    /// </summary>
    public readonly string OriginalVideoFileURL;

    /// <summary>
    /// Video path for the trimmed video
    /// </summary>
    public readonly string VideoFileURL;

    /// <summary>
    /// The value at which the trim starts
    /// </summary>
    public readonly TimeSpan? TrimStart;

    /// <summary>
    /// The value at which the trim stops
    /// </summary>
    public readonly TimeSpan? TrimEnd;

    /// <summary>
    /// Holds the original and trimmed video paths of a segment and its trim range.
    /// </summary>
    /// <param name="originalVideoFileURL">The original video path</param>
    /// <param name="videoFileURL">Video path for the trimmed video</param>
    /// <param name="trimStart">The value at which the trim starts</param>
    /// <param name="trimEnd">The value at which the trim stops</param>
    public SegmentTrimInfo(string originalVideoFileURL, string videoFileURL, TimeSpan? trimStart, TimeSpan? trimEnd) 
    {
        // The original path is kept beside the trimmed path so the untrimmed source stays
        // reachable after trimming.
        this.OriginalVideoFileURL = originalVideoFileURL;
        this.VideoFileURL = videoFileURL;

        // Both trim bounds are nullable and stored exactly as given, with no check that start
        // precedes end; readers must handle either being null.
        this.TrimStart = trimStart;
        this.TrimEnd = trimEnd;
    }
}
