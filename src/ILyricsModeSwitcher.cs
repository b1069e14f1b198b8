/// <summary>
/// Switches the lyrics mode, shows lyrics and reports the current LyricsMode.
/// </summary>
public interface ILyricsModeSwitcher
{
	void SwitchMode();

	void ShowLyrics();

	LyricsMode CurrentMode { get; }

}
