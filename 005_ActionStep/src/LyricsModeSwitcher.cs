using System;

public class LyricsModeSwitcher : SingletonMonoBehaviour<LyricsModeSwitcher>
{

    public static event Action OnLyricsModeSwitched;

    /// <summary>
    /// Only Karaoke goes to Aligned. Any other mode goes to Karaoke. The setting is saved before
    /// the event, so handlers read the new mode.
    /// </summary>
    public void SwitchMode()
    {
        var mode = ActiveUserSettings.VoiceKaraokeLyricsMode;
        if (mode == KaraokeLyricsModes.Karaoke)
        {
            mode = KaraokeLyricsModes.Aligned;
        }
        else
        {
            mode = KaraokeLyricsModes.Karaoke;
        }

        ActiveUserSettings.VoiceKaraokeLyricsMode = mode;

        if (OnLyricsModeSwitched != null)
        {
            OnLyricsModeSwitched();
        }
    }
}
