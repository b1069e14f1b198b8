/*
 * Pairs a genre name with a cover image URL read from coverImg.
 */
using Newtonsoft.Json;

public class GenreApiResponse {
	public string Genre;

	[JsonProperty("coverImg")]
	public string ImageUrl;

	public GenreApiResponse(string genre, string imageUrl) {
		Genre = genre;
		ImageUrl = imageUrl;
	}
}
