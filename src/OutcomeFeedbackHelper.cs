using System;
using UniRx;

/// <summary>
/// The audio feedback on a song's outcome in a guided lesson stage: after a wait, the fail or success
/// jingle with its loop, and the voice-over the suggested next action carries. Disposing it cancels a
/// pending feedback and stops what plays.
/// </summary>
public class OutcomeFeedbackHelper : IDisposable
{
    private readonly EndScreenSounds sounds = new EndScreenSounds();
    private readonly bool playerFailed;
    private readonly SongActionSuggestion suggestion;
    private IDisposable wait;

    public OutcomeFeedbackHelper(bool playerFailed, SongActionSuggestion suggestion)
    {
        this.playerFailed = playerFailed;
        this.suggestion = suggestion;
    }

    public void WaitBeforePlayingAudioFeedback(TimeSpan delay)
    {
        Disposable.SafeDispose(ref wait);
        wait = Observable.Timer(delay).Subscribe(_ =>
        {
            if (playerFailed)
            {
                sounds.PlayFailSounds();
            }
            else
            {
                sounds.PlaySuccessSounds();
            }
            if (suggestion.VoiceoverClipId.HasValue)
            {
                sounds.PlayVoice(suggestion.VoiceoverClipId.Value, 0f);
            }
        });
    }

    public void Dispose()
    {
        Disposable.SafeDispose(ref wait);
        sounds.UnloadClips();
    }
}
