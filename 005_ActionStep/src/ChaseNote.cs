using System.Collections.Generic;

/// <summary>One step of a chase-the-note event: what it does and the notes it uses, in order.</summary>
public class ChaseNote
{
    public WorkoutStepType Type { get; set; }

    public List<MidiInformation> MidiInfo { get; set; }

    public List<MessageInformation> MessageInfo { get; set; }
}
