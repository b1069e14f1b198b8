using UnityEngine;

/// <summary>
/// One note of a minigame level, read from the task's "gameData": its MIDI number.
/// </summary>
public class MidiNote
{
    public int MidiValue { get; set; }

    /// <summary>
    /// The MIDI number held inside the singer's range, e.g. 50 in 55..70 gives 55.
    /// </summary>
    public int ClampMidiNumberWithinBounds(int lowest, int highest)
    {
        return Mathf.Clamp(MidiValue, lowest, highest);
    }
}
