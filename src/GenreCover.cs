/*
 * Pairs a genre name with a cover image URL read from the JSON key coverImg.
 */
using Newtonsoft.Json;

public class GenreCover
{
    public string Genre;
    [JsonProperty("coverImg")]
    public string ImageUrl;

    public GenreCover(string genre, string imageUrl)
    {
        Genre = genre;
        ImageUrl = imageUrl;
    }
}
