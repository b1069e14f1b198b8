/*
 * Drives the single suggested action on the song-failed screen. DoSongFeedback stores the page and
 * picks the gameplay notification error if there is one, otherwise TryAgain. It then sets the
 * action's heading and description text and may play a voice clip. A click hands the action to the
 * stored page and resets the screen to TryAgain without voice, so DoSongFeedback must run before
 * any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SongFailedSuggestionManager : SuggestionManager
{
	private const float VoiceOverDelaySeconds = 2.0f;

	public Text NextActionText;  // Only the most central action that user needs to follow next is mentioned here, like tuner checking or audio troubleshooting.
	public Text Description;  // All possible explanation components are mentioned here
	private SuggestionManager.SuggestedAction nextAction;
	public SongFailedMenuPage SongFailedMenuPage { get; private set; }

	protected override void PlayVoice(VoiceOver.Clip voice)
	{
		// Every voice clip on this screen plays with the 2 second delay.
		PlayVoice(voice, VoiceOverDelaySeconds);
	}

	public void DoSongFeedback(SongFailedMenuPage songFailedMenuPage)
	{
		SongFailedMenuPage = songFailedMenuPage;
		SuggestionManager.SuggestedAction NotificationErrorSuggestion = GetNotificationError () ?? SuggestionManager.SuggestedAction.TryAgain;
		SetNextAction(NotificationErrorSuggestion);
	}

	private void SetNextAction(SuggestionManager.SuggestedAction action, Boolean playVoice = true)
	{
		nextAction = action;
		if (playVoice)
		{
			VoiceOver.Clip? voice = GetActionVoice (nextAction);
			if(voice!=null)
				PlayVoice(voice.Value);
		}

		NextActionText.text = GetActionText(action);
		Description.text = GetDescriptionText (action);
	}

	private VoiceOver.Clip? GetActionVoice (SuggestionManager.SuggestedAction action)
	{
		switch (action)
		{
			// Troubleshooting and the tuner have no voice clip and reach the null return.
			case SuggestedAction.TroubleshootAudio:
				break;
			case SuggestedAction.OpenTuner:
				break;
			case SuggestedAction.TryAgain:
				// The integer Range leaves out its maximum, so the value is 0, 1 or 2. That plays
				// SES_DoBetter one time in three and SES_TryAgain otherwise.
				int startingFeedbackVoice = UnityEngine.Random.Range(0, 3);
				return (startingFeedbackVoice == 0 ? VoiceOver.Clip.SES_DoBetter : VoiceOver.Clip.SES_TryAgain);
			default:
				break;
		}
		return null;
	}
	private string GetActionText (SuggestionManager.SuggestedAction action)
	{
		switch (action)
		{
			case SuggestedAction.TroubleshootAudio:
				return "Troubleshooting";
			case SuggestedAction.OpenTuner:
				return "Check tuning";
			case SuggestedAction.TryAgain:
			// Any other action shares the TryAgain text.
			default:
				return "Try again";
		}
	}
	private string GetDescriptionText (SuggestionManager.SuggestedAction action)
	{
		switch (action)
		{
			case SuggestedAction.TroubleshootAudio:
				return "Privaren couldn't hear you play. Click 'Troubleshooting' and we will help you set things up correctly."; 
			case SuggestedAction.OpenTuner:
				// The instrument name comes from the current profile when the text is built and is
				// lowercased inside the sentence.
				return "Something didn't sound right. Are you sure your " + InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower() + " is in tune?";
			case SuggestedAction.TryAgain:
			default:
				return "Oh well. Looks like you missed too many notes, but don’t worry, you can try to play the song again!";
		}
	}

	public void NextActionClicked()
	{
		SongFailedMenuPage.ExecuteSuggestedAction (nextAction);
		SetNextAction(SuggestionManager.SuggestedAction.TryAgain,false);
	}
}
