using System.Collections.Generic;

/// <summary>
/// Settings of one delivery voice trainer level, read from the task's "gameData": the notes the
/// platforms are built from, in order, and how sung notes chain for the score.
/// </summary>
public class DeliveryVoiceTrainerLevelData : MinigameTaskBase
{
    public ChainingType ChainingType { get; set; }

    public List<MidiNote> MidiNotes { get; set; }
}
