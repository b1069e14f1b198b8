/// <summary>
/// Data holder for one instrument's tuning video strings: one general entry and one per skill
/// level, plus message and voiceover string arrays.
/// </summary>
public class TuningVideoInfo {
    public Instrument Instrument { get; set; }


    public string TuningVideo { get; set; }
	public string TuningVideoNewbie { get; set; }
    public string TuningVideoBeginner { get; set; }
    public string TuningVideoIntermediate { get; set; }
    public string TuningVideoAdvanced { get; set; }

    public string[] Messages { get; set; }
    public string[] Voiceovers { get; set; }
}
