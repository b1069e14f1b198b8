/*
 * Picks and plays audio cues for a song-selection prompt, based on the challenge-setup flag and
 * the song action suggestion. Each instance owns one SoundEffectPlayer, which Dispose releases.
 */
using System;

public class PromptVoicePlayer : IDisposable
{
	private SoundEffectPlayer soundEffectPlayer = new SoundEffectPlayer();
	private bool isChallengeSetup;
	private SongActionSuggestion playActionSuggestion;

	public PromptVoicePlayer(bool isChallengeSetup, SongActionSuggestion playActionSuggestion)
	{
		this.isChallengeSetup = isChallengeSetup;
		this.playActionSuggestion = playActionSuggestion;
	}

	public void PlayPromptVoice()
	{
		// Challenge setup wins over any suggestion; otherwise Continue-type or Perfect suggestions
		// get the new-territory cue and every other suggestion gets the think cue.
		if (isChallengeSetup)
			soundEffectPlayer.PlayChallengePickSong();
		else if (playActionSuggestion.Type == SongActionSuggestionType.Continue || playActionSuggestion == SongActionSuggestion.Perfect)
			soundEffectPlayer.PlayNewTerritory();
		else
			soundEffectPlayer.PlayThink();
	}

	public void PlayVoiceover(TimeSpan? voiceoverTimespan = null)
	{
		var clipIdOrNull = playActionSuggestion.VoiceoverClipId;
		
		// Suggestions without a voiceover clip play nothing.
		if (clipIdOrNull.HasValue)
		{
			// The optional timespan is passed as seconds, so 2.5 s becomes 2.5f and null gives 0f.
			soundEffectPlayer.PlayOneShot(clipIdOrNull.Value, voiceoverTimespan.HasValue ? (float)voiceoverTimespan.Value.TotalSeconds : 0f, false);
		}
	}

	public void SetDefaultRedDotOptions()
	{
		if (isChallengeSetup)
			return;
		// Only null options are set, so an existing value, even false, is kept.
		if (OptionsPersistence.ShowRedDotForSongs == null)
			OptionsPersistence.ShowRedDotForSongs = true;
		if (OptionsPersistence.ShowRedDotForChallenges == null)
			OptionsPersistence.ShowRedDotForChallenges = true;
	}

	public void Dispose()
	{
		soundEffectPlayer.Dispose();
	}
}
