using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// One item of a home screen row: what kind of content it is, its id and, for a song, the song
/// (for a task, the task's data).
/// </summary>
public class HomeContentRowItem
{
    public enum ContentType
    {
        Song,
        Task
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public ContentType Type { get; set; }

    public string Id { get; set; }

    public Song SongDetails { get; set; }

    /// <summary>For a task, its data as the syllabus gives a task (read by Task.ParseTask).</summary>
    public System.Collections.Generic.Dictionary<string, object> TaskDetails { get; set; }
}
