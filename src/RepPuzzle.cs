using System;
using System.Collections.Generic;

/// <summary>
/// Task data for an ear puzzle, holding its levels.
/// </summary>
public class EarPuzzleTaskData : MinigameTaskBase
{
    public List<EarPuzzleLevelData> Levels { get; set; }
}

// Defines a single puzzle level.
public class EarPuzzleLevelData
{
    public string Name { get; set; }

    public int Tries { get; set; }

    public List<EarPuzzleNodeData> Nodes { get; set; }
    public List<EarPuzzleConnectionData> Connections { get; set; }
    public List<EarPuzzleNoteData> Notes { get; set; }
}

// Defines a static element.
public class EarPuzzleNodeData
{
    public string Id { get; set; }

    public EarPuzzleNodeType Type { get; set; }

    public int X { get; set; }
    public int Y { get; set; }
}

// Defines a connection between two elements.
public class EarPuzzleConnectionData
{
    // Source.
    public string Source { get; set; }

    // Target.
    public string Target { get; set; }

    // Type of connection.
    public EarPuzzleConnectionType Type { get; set; }

    public int? Interval { get; set; }
}

// Defines notes for slots.
public class EarPuzzleNoteData
{
    // Id of the slot this note belongs to.
    public string Slot { get; set; }

    /// <summary>
    /// Nullable, so a note can be defined without a MIDI number.
    /// </summary>
    public int? MidiNote { get; set; }

    // Hex Color of this note.
    public string HexColor { get; set; }

    public bool ShowName { get; set; }
}
