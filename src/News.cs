/*
 * A news message read from JSON; the time, image_url and more_url keys are mapped explicitly, and
 * Image is assigned in code once the image is downloaded.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class News {
    [JsonProperty("time")]
    public DateTime TimeStamp { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }

    [JsonProperty("image_url")]
    public string ImageUrl { get; set; }
    public Texture2D Image { get; set; }

    [JsonProperty("more_url")]
    public string MoreUrl { get; set; }
}
