/*
 * Picks the single suggestion shown on the failed-song screen, then sets its button text and
 * description. A notification error from the base class wins; otherwise the suggestion is
 * TryAgain. After a click, the suggestion falls back to TryAgain without a voice line, so further
 * clicks replay the song.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongFailedSuggestionManager : SuggestionManager
{
    /// <summary>
    /// Fixed delay for every voice line on this screen, used by the PlayVoice override.
    /// </summary>
    private const float VoiceOverDelaySeconds = 2f;
        
    public Text NextActionText;
    public Text Description;

    private SuggestedAction nextAction;
    
    public SongFailedMenuPage SongFailedMenuPage { get; private set; }

    protected override void PlayVoice(Voiceovers.Voice VoiceEnum)
    {
        PlayVoice(VoiceEnum, VoiceOverDelaySeconds);
    }

    public void DoSongFeedback(SongFailedMenuPage menu) 
    {
        SongFailedMenuPage = menu;

        var notificationError = GetNotificationError();
        // GetNotificationError may already have queued a voice for the error before SetNextAction
        // runs.
        SetNextAction(notificationError ?? SuggestedAction.TryAgain);
    }

    /// <summary>
    /// The playVoice flag lets a click reset the button silently.
    /// </summary>
    private void SetNextAction(SuggestedAction suggestedAction, bool playVoice = true) 
    {
        nextAction = suggestedAction;

        if (playVoice)
        {
            var actionVoice = GetActionVoice(nextAction);
            if(actionVoice != null) {
                PlayVoice((Voiceovers.Voice)actionVoice);
            }
        }
        
        NextActionText.text = GetActionText(suggestedAction);
        Description.text = GetDescriptionText(suggestedAction);
    }

    private Voiceovers.Voice? GetActionVoice(SuggestedAction suggestedAction) {
        switch (suggestedAction) {
            case SuggestedAction.TryAgain:
                // Unity's integer Range excludes 3, so SES_DoBetter plays for one result in three.
                var random = Random.Range(0, 3);
                if (random == 0)
                {
                    return Voiceovers.Voice.SES_DoBetter;
                }
                return Voiceovers.Voice.SES_TryAgain;
            default:
                return null;
        }
    }

    private string GetActionText(SuggestedAction suggestedAction) 
    {
        switch(suggestedAction) 
        {
            case SuggestedAction.TroubleshootAudio:
                return "Troubleshooting";
            case SuggestedAction.OpenTuner:
                return "Check tuning";
            case SuggestedAction.TryAgain:
            default:
                return "Try again";
        }
    }

    private string GetDescriptionText(SuggestedAction suggestedAction) 
    {
        switch(suggestedAction) 
        {
            case SuggestedAction.TroubleshootAudio:
                return "Privaren couldn't hear you play. Click 'Troubleshooting' and we will help you set things up correctly.";
            case SuggestedAction.OpenTuner:
                // The instrument name is lower-cased to fit inside the sentence.
                return "Something didn't sound right. Are you sure your " + ProfileManager.CurrentInstrument.DisplayString().ToLower() + " is in tune?";
            case SuggestedAction.TryAgain:
            default:
                return "Oh well. Looks like you missed too many notes, but don’t worry, you can try to play the song again!";
        }
    }
    
    /// <summary>
    /// Runs the stored action, then resets to TryAgain with no voice, so the next click replays the
    /// song.
    /// </summary>
    public void NextActionClicked() {
        SongFailedMenuPage.ExecuteSuggestedAction(nextAction);

        SetNextAction(SuggestedAction.TryAgain, playVoice: false);
    }
}
