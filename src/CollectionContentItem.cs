/*
 * One entry in a collection's contents, read from JSON; Type decides whether the song details or
 * the raw task dictionary is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class CollectionContentItem
{
    public string Id { get; set; }

    public enum ItemType { Song, Task }

    public ItemType Type { get; set; }

    [JsonProperty("details")]
    public SongData SongDetails { get; set; }

    [JsonProperty("task_details")]
    public Dictionary<string, object> TaskDetails { get; set; }
}
