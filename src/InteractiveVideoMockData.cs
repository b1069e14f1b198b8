using System.Collections.Generic;

/// <summary>
/// json containing all the videos available.
/// </summary>
public class InteractiveVideoEditorData
{
    /// <summary>
    /// List order sets the indices used by the selection buttons and by CurrentSelectedVideo.
    /// </summary>
    public List<VideoDataDetails> Videos { get; set; }
}

public class VideoDataDetails
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string ThumbnailUrl { get; set; }
}

/// <summary>
/// json containing all videos available.
/// </summary>
public class InteractiveVideoVideoData
{
    public List<InteractiveVideoVideoDetails> Videos { get; set; }
}

public class InteractiveVideoVideoDetails
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string ThumbnailUrl { get; set; }
}
