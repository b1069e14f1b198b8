/*
 * Base class for the end-screen suggestion managers. It maps the last gameplay notification to a
 * suggestion and a voice line, and it wraps an EndScreenSounds instance for voice and sound
 * playback. Subclasses supply PlayVoice with their own delay, which both the error handling and
 * their own code use.
 */
using UnityEngine;

public abstract class SuggestionManager : MonoBehaviour
{
    /// <summary>
    /// Negative values leave 0 and above free for subclass enums that extend this list.
    /// </summary>
    public enum SuggestedAction
    {
        TryAgain = -3,
        TroubleshootAudio = -2,
        OpenTuner = -1,
    }

    protected abstract void PlayVoice(Voiceovers.Voice voiceEnum);

    private EndScreenSounds endScreenSounds = new EndScreenSounds();

    /// <summary>
    /// Plays the matching voice as a side effect and returns the suggestion; it returns null for
    /// any other notification.
    /// </summary>
    protected SuggestedAction? GetNotificationError()
    {
        switch (GameplayStatusNotifierUI.LastNotification)
        {
            case GameplayStatusNotifierUI.GamplayStatus.BacktrackTooLoud:
                PlayVoice(Voiceovers.Voice.SES_TooLoud);
                return SuggestedAction.TryAgain;
            case GameplayStatusNotifierUI.GamplayStatus.NoMic:
            case GameplayStatusNotifierUI.GamplayStatus.CannotHear:
                PlayVoice(Voiceovers.Voice.SES_NoMic);
                return SuggestedAction.TroubleshootAudio;
            case GameplayStatusNotifierUI.GamplayStatus.NotInTune:
                PlayVoiceOutOfTune();
                return SuggestedAction.OpenTuner;
        }

        return null;
    }

    private void PlayVoiceOutOfTune()
    {
        // Instruments not listed play no out-of-tune voice.
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Guitar:
                PlayVoice(Voiceovers.Voice.SES_OutOfTune);
                break;
            case Instrument.Bass:
                PlayVoice(Voiceovers.Voice.SES_OutOfTuneBass);
                break;
            case Instrument.Ukulele:
                PlayVoice(Voiceovers.Voice.SES_OutOfTuneUkulele);
                break;
        }
    }

    protected void PlayVoice(Voiceovers.Voice VoiceEnum, float delaySeconds)
    {
        endScreenSounds.PlayVoice(VoiceEnum, delaySeconds);
    }

    public void PlayFailSounds()
    {
        endScreenSounds.PlayFailSounds();
    }

    public void PlayNormalSounds()
    {
        endScreenSounds.PlayNormalSounds();
    }

    public void PlaySuccessSounds()
    {
        endScreenSounds.PlaySuccessSounds();
    }

    /// <summary>
    /// Resets the sounds whenever the component is disabled.
    /// </summary>
    void OnDisable()
    {
        endScreenSounds.Reset();
    }
}
