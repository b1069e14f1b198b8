/// <summary>
/// Plays mission result effects: a well-done effect, a looping success effect with the
/// mission-passed voice-over, or highscore sounds paired with the success loop.
/// </summary>
public class MissionResultOrchestration : NotesResultEffect {
	public void PlayWellDone () {
		PlayFullCircleEffect (SoundClips.ClipId.SES_WellDone, 0, false);
	}

	public void PlayMissionPassed () {
		VoiceOverPlayer.Play (VoiceoverType.MissionPassed);
		PlayFullCircleEffect (SoundClips.ClipId.SES_SuccessLoop, 0, true);
	}

	public void PlayHighscore () {
		ShowResultSounds (SoundClips.ClipId.SES_Highscore, SoundClips.ClipId.SES_SuccessLoop, 0);
	}
}
