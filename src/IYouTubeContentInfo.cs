/// <summary>
/// Flags whether content comes from YouTube and whether it is personal YouTube content.
/// </summary>
public interface IYouTubeContentInfo
{
	bool YouTubeContent { get; }
	bool PersonalYouTubeContent { get; }

}
