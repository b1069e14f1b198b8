using System.Collections.Generic;

/// <summary>One step of a chase-the-note event: the notes it waits for, in order.</summary>
public class ChaseNote
{
    public List<MidiInformation> MidiInfo { get; set; }
}
