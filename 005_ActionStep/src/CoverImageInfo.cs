using Newtonsoft.Json;

/// <summary>
/// A cover image of a mission: its address and the genre it is for ("" for the default image; the
/// syllabus lists alternatives per genre under "alternative_cover_images").
/// </summary>
public class CoverImageInfo
{
    public CoverImageInfo(string genre, string url)
    {
        Genre = genre;
        ImageUrl = url;
    }

    [JsonProperty("genre")]
    public string Genre { get; private set; }

    [JsonProperty("url")]
    public string ImageUrl { get; private set; }
}
