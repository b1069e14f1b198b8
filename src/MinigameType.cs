/// <summary>
/// The kinds of minigame a task can start, as the task data names them in "gameType".
/// </summary>
public enum MinigameType
{
    Unknown,
    Puzzle,
    FindNote,
    ChaseVoiceNote,
    ShieldVoiceTrainer,
    VibratoVisualizer,
    DeliveryVoiceTrainer,
    VoiceBreakOut
}
