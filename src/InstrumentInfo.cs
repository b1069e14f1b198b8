/// <summary>
/// Represents all available information for a particular instrument
/// </summary>
public class InstrumentInfo
{
    /// <summary>
    /// Type of the instrument
    /// </summary>
    public Instrument Instrument { get; set; }

    /// <summary>
    /// URL to video for tuning a specific instrument
    /// </summary>
    public string TuningVideo { get; set; }

    /// <summary>
    /// URL to tuning video specific to beginner level users
    /// </summary>
    public string TuningVideoNewbie { get; set; }

    /// <summary>
    /// URL to new instrument video specific to beginner level users
    /// </summary>
    public string TuningVideoBeginner { get; set; }

    /// <summary>
    /// URL to to tuning video specific to intermediate level users
    /// </summary>
    public string TuningVideoIntermediate { get; set; }

    /// <summary>
    /// URL to to tuning video specific to advanced level users
    /// </summary>
    public string TuningVideoAdvanced { get; set; }

    /// <summary>
    /// Feedback messages based on deviation of strings
    /// </summary>
    public string[] Messages { get; set; }

    /// <summary>
    /// Feedback voice overs based on deviation to go with messages string
    /// </summary>
    public string[] Voiceovers { get; set; }
}
