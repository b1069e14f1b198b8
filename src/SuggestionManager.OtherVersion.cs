/*
 * Base for end-screen suggestion managers: turns the last gameplay notification into an
 * audio-related suggestion with a matching voice-over and wraps the end-screen sounds object each
 * instance owns. Subclasses supply the one-argument PlayVoice, normally adding their own wait
 * time, and the sounds are released when the component is disabled.
 */
using UnityEngine;

public abstract class SuggestionManager : MonoBehaviour
{
    public enum LoginSuggestion
    {
        TryAgain = -3,
        TroubleshootAudio = -2,
        OpenTuner = -1
    }
    private EndScreenSounds endScreenSounds = new EndScreenSounds();

    /// <summary>
    /// Returns null when the last notification is not an audio problem, letting the caller grade
    /// the song instead; otherwise it plays the voice before returning.
    /// </summary>
    protected LoginSuggestion? GetNotificationError()
    {
        switch (GameplayStatusNotifierUI.LastNotification)
        {
            case GameplayStatusNotifierUI.Notification.BacktrackTooLoud:
                PlayVoice(SoundBank.VoiceOverID.SES_TooLoud);
                return LoginSuggestion.TryAgain;
            case GameplayStatusNotifierUI.Notification.NoMic:
            // Both a missing microphone and not being heard lead to troubleshooting.
            case GameplayStatusNotifierUI.Notification.CannotHear:
                PlayVoice(SoundBank.VoiceOverID.SES_NoMic);
                return LoginSuggestion.TroubleshootAudio;
            case GameplayStatusNotifierUI.Notification.NotInTune:
                PlayVoiceOutOfTune();
                return LoginSuggestion.OpenTuner;
            default:
                return null;
        }
    }

    private void PlayVoiceOutOfTune()
    {
        // Instruments other than these three get no voice, though OpenTuner is still suggested.
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Guitar:
                PlayVoice(SoundBank.VoiceOverID.SES_OutOfTune);
                break;
            case Instrument.Bass:
                PlayVoice(SoundBank.VoiceOverID.SES_OutOfTuneBass);
                break;
            case Instrument.Ukulele:
                PlayVoice(SoundBank.VoiceOverID.SES_OutOfTuneUkulele);
                break;
        }
    }

    protected void PlayVoice(SoundBank.VoiceOverID voiceOverId, float voiceoverWaitTime)
    {
        endScreenSounds.PlayVoiceOver(voiceOverId, voiceoverWaitTime, false);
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

    protected abstract void PlayVoice(SoundBank.VoiceOverID voiceOverId);

    private void OnDisable()
    {
        endScreenSounds.Release();
    }
}
