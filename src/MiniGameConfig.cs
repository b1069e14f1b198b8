/*
 * Holds settings for one minigame as plain auto-properties with public getters and setters; there
 * are no defaults beyond C#'s false, 0 and null and no validation, so the code that builds it must
 * set every value it needs.
 */
using MiniGames;

public class MiniGameConfig
{
    public MiniGameActionTask ActionTask { get; set; }
    public bool UnlimitedTime { get; set; }
    public bool ShowPresentScreen { get; set; }
    public bool ShowInstrumentAndSheet { get; set; }
    public bool MGPView { get; set; }
    public bool MGPArrow { get; set; }
    public bool DisableColors { get; set; }
    public bool SheetTask { get; set; }
    public int AmountOfChordsInBeginning { get; set; }
    public int TotalSeconds { get; set; }
    public int PlusSeconds { get; set; }
    public int MinusSeconds { get; set; }
    public int ShowDotsAfterSeconds { get; set; }
    public int TimesToPlayInOnceAndPractice { get; set; }
    public int GameType { get; set; }
    public string GameMode { get; set; }
    public MiniGameSource Source { get; set; }
}
