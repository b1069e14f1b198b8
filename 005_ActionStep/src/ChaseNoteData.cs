using System.Collections.Generic;

/// <summary>The chase-the-note payload of an interactive-video event: its steps, in order.</summary>
public class ChaseNoteData : MinigameTaskBase
{
    public List<ChaseNote> Steps { get; set; }
}
