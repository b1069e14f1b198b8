using System;

/// <summary>
/// Constants of the song creator (the tab editor and its backing tracks).
/// </summary>
public static class GuiConstants
{
    /// <summary>The longest backing track the editor takes (the sources give no value).</summary>
    public static readonly TimeSpan SongMaxLength = TimeSpan.FromMinutes(10);

    /// <summary>
    /// What detecting from the backing track fills the score with: bass notes on bass, chords on
    /// every other instrument (as the editor's confirmation text says).
    /// </summary>
    public static string ChordTranscriptionString
    {
        get { return ProfileManager.CurrentInstrument == Instrument.Bass ? "bass notes" : "chords"; }
    }
}
