/// <summary>
/// Holds the minigame type a find-note controller is set up with.
/// </summary>
public class FindNoteControllerData
{
    public MinigameType GameType { get; set; }
}
