/// <summary>
/// What a button or key of the song editor asks the editor to do (bars, alignment, backing track,
/// playback, transcription).
/// </summary>
public enum EditorAction
{
    BarsEdit,
    BarsFill,
    BarsTrim,
    BarsInsert,
    BarsRemove,
    PartMarkersEdit,
    ManualAlign,
    AutoAlign,
    EditBackingTrack,
    SynthPlaybackOn,
    SynthPlaybackOff,
    ClickPlaybackOn,
    ClickPlaybackOff,
    Play,
    TogglePause,
    SkipToBeginning,
    Transcribe,
}
