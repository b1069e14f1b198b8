using Newtonsoft.Json;

// Holds the highscore value of a daily goal.
public class HighscoreEntry {
    /// <summary>
    /// Mapped from the server's "highscore" JSON field.
    /// </summary>
    [JsonProperty("highscore")]
    public int Highscore { get; set; }
}
