/// <summary>A YouTube video chosen for transcription: its id (as in "watch?v=") and its title.</summary>
public class YouTubeVideo
{
    public YouTubeVideo(string videoId, string title)
    {
        VideoId = videoId;
        Title = title;
    }

    public string VideoId { get; private set; }

    public string Title { get; private set; }
}
