/*
 * Closes the audio setup page through the base class, then raises a static event for any
 * subscribers.
 */
using System;

public class AudioSetupMenuPage : SimpleMenuPage<AudioSetupMenuPage>
{
    public static event Action OnAudioSetupClosed;

    protected override void Close()
    {
        base.Close();

        if(OnAudioSetupClosed != null)
        {
            OnAudioSetupClosed();
        }
    }
}
