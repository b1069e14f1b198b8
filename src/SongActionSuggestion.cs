/// <summary>
/// Possible actions that can be suggested to the player when song
/// progression or a song performance is evaluated.
/// </summary>
public class SongActionSuggestion
{
    /// <summary>
    /// None means there is no suggestion. Callers compare Type with SongActionType.None, for
    /// example to hide the secondary button.
    /// </summary>
    public static readonly SongActionSuggestion None = new SongActionSuggestion(SongActionType.None);
	public static readonly SongActionSuggestion Continue = new SongActionSuggestion(SongActionType.Continue);
    public static readonly SongActionSuggestion Play = new SongActionSuggestion(SongActionType.Play);
    public static readonly SongActionSuggestion Practice = new SongActionSuggestion(SongActionType.Practice);
    public static readonly SongActionSuggestion Master = new SongActionSuggestion(SongActionType.Master);
    public static readonly SongActionSuggestion Troubleshoot = new SongActionSuggestion(SongActionType.Troubleshoot);
    /// <summary>
    /// PlayAgain and Perfect both have Type Play. PlayNextPart, ContinuePersonalizedLesson and
    /// FinishMission all have Type Continue. Only their Labels tell them apart under ==.
    /// </summary>
    public static readonly SongActionSuggestion PlayAgain = new SongActionSuggestion(SongActionType.Play, "Play again");
    public static readonly SongActionSuggestion Perfect = new SongActionSuggestion(SongActionType.Play, "Perfect it");
    public static readonly SongActionSuggestion PlayNextPart = new SongActionSuggestion(SongActionType.Continue, "Next part");

    public static readonly SongActionSuggestion ContinuePersonalizedLesson = new SongActionSuggestion(SongActionType.Continue, "Continue lesson");
    public static readonly SongActionSuggestion FinishMission = new SongActionSuggestion(SongActionType.Continue, "Finish mission");
    public static readonly SongActionSuggestion Skip = new SongActionSuggestion(SongActionType.Skip, "Skip");

    /// <summary>
    /// The label defaults to the enum name, so Practice gets the label "Practice".
    /// </summary>
    public SongActionSuggestion(SongActionType type) : this(type, type.ToString())
    { }

    public SongActionSuggestion(SongActionType type, string label, Voiceovers.Voice? voiceoverClipId = null)
    {
		Type = type;
        Label = label;
        VoiceoverClipId = voiceoverClipId;
    }

    public SongActionType Type { get; private set; }

    public string Label { get; private set; }

    /// <summary>
    /// The voice-over said with this suggestion, when one was given (Customize); null otherwise.
    /// </summary>
    public Voiceovers.Voice? VoiceoverClipId { get; private set; }

    /// <summary>
    /// A copy of the suggestion (same Type and Label, so equal to it) that says the given voice-over.
    /// </summary>
    public static SongActionSuggestion Customize(SongActionSuggestion suggestion, Voiceovers.Voice? voiceoverClipId = null)
    {
        return new SongActionSuggestion(suggestion.Type, suggestion.Label, voiceoverClipId);
    }

    /// <summary>
    /// Equality compares Type and Label only. The voice-over is ignored, so a customized copy
    /// equals its source.
    /// </summary>
    public override bool Equals(object obj)
    {
        SongActionSuggestion other = obj as SongActionSuggestion;
        if (other == null)
            return false;
        return other.Type == Type && other.Label == Label;
    }

    public override int GetHashCode()
    {
        // Uses the default reference-based hash, not Type and Label.
        return base.GetHashCode();
    }

    public static bool operator ==(SongActionSuggestion left, SongActionSuggestion right)
    {
        // The same reference, including two nulls, is equal; exactly one null is not equal.
        if (ReferenceEquals(left, right))
            return true;
        // The casts to object keep these null checks from calling this operator again.
        if ((object)left == null || (object)right == null)
            return false;
        return left.Type == right.Type && left.Label == right.Label;
    }

    public static bool operator !=(SongActionSuggestion left, SongActionSuggestion right)
    {
        return !(left == right);
    }

	/// <summary>
	/// Overridden ToString for debugging purposes.
	/// </summary>
	public override string ToString()
	{
		return string.Format ("[SongActionSuggestion: Type={0}, Label={1}]", Type, Label);
	}
}
