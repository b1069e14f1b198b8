/*
 * Switches the stored voice lyrics mode between Karaoke and Aligned, saves it, then raises a
 * static event so listeners can refresh.
 */
using System;

public class LyricsModeSwitcher : SingletonBehaviour<LyricsModeSwitcher>
{

    public static event Action OnLyricsModeSwitched;

    public void SwitchMode()
    {
        var mode = PrivarenSettings.VoiceKaraokeLyricsMode;
        // Every mode other than Karaoke becomes Karaoke.
        if (mode == VoiceLyricsMode.Karaoke)
        {
            mode = VoiceLyricsMode.Aligned;
        }
        else
        {
            mode = VoiceLyricsMode.Karaoke;
        }

        PrivarenSettings.VoiceKaraokeLyricsMode = mode;

        if (OnLyricsModeSwitched != null)
        {
            OnLyricsModeSwitched();
        }
    }
}
