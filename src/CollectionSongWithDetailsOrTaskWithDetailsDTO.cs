/*
 * Json.NET item of a collection's contents: a song is deserialized directly, while a task stays a
 * raw dictionary for later parsing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class CollectionSongWithDetailsOrTaskWithDetailsDTO
{
    public enum ItemType
    {
        Song,
        Task
    }

    public string Id { get; set; }
    
    public ItemType Type { get; set; }

    [JsonProperty("details")]
    public Song SongDetails { get; set; }
    
    [JsonProperty("task_details")]
    public Dictionary<string, object> TaskDetails { get; set; }
}
