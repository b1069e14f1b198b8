/*
 * News entry read from JSON, with time, image_url and more_url mapped to properties; Image holds a
 * texture that NewsItemView shows or hides.
 */
using Newtonsoft.Json;
using UnityEngine;

public class NewsModel
{
    [JsonPropertyAttribute("time")]
    public System.DateTime TimeStamp { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    [JsonPropertyAttribute("image_url")]
    public string ImageUrl { get; set; }

    public Texture2D Image { get; set; }

    [JsonPropertyAttribute("more_url")]
    public string MoreUrl { get; set; }
}
