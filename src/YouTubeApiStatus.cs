/*
 * JSON-mapped flags saying whether YouTube content and personal YouTube content are available.
 */
using Newtonsoft.Json;

public class YouTubeApiStatus : ClientTransferable {
    public YouTubeApiStatus () {
    }

    private YouTubeApiStatus (bool youTubeContent, bool personalYouTubeContent) {
        YouTubeContent = youTubeContent;
        PersonalYouTubeContent = personalYouTubeContent;
    }

    [JsonProperty("youtube_content_available")]
    public bool YouTubeContent { get; set; }

    [JsonProperty("personal_youtube_content_available")]
    public bool PersonalYouTubeContent { get; set; }

    /// <summary>
    /// Serves as the fallback after a failed status request, so both features count as unavailable.
    /// </summary>
    public static ClientTransferable Default () {
        return new YouTubeApiStatus (false, false);
    }
}
