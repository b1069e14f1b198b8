/// <summary>
/// The colour set of the voice lyrics lines: the normal play colours, the practice mode colours,
/// and the greyed colours used while a gameplay pop-up is shown.
/// </summary>
public enum LyricColorPalette
{
    Default,
    PracticeMode,
    ShowingPopup
}
