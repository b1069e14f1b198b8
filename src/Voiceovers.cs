/// <summary>
/// The spoken lines of the end screens. Each voice has the name of its sound clip in
/// SoundClips.ClipId, which is how EndScreenSounds finds the clip to play.
/// </summary>
public static class Voiceovers
{
    public enum Voice
    {
        SES_TooEasy,
        SES_PlayParticeMode,
        SES_AnotherTest,
        SES_UnlockContent,
        SES_DoBetter,
        SES_TryAgain,
        SES_AlmostPass,
        SES_AlmostPerfect,
        SES_WellDone,
        SES_NoMic,
        SES_OutOfTune,
        SES_OutOfTuneBass,
        SES_OutOfTuneUkulele,
        SES_Perfect,
        SES_Timing,
        SES_TooHard,
        SES_TooLoud,
    }

    public static SoundClips.ClipId ToClipId(this Voice voice)
    {
        return (SoundClips.ClipId)System.Enum.Parse(typeof(SoundClips.ClipId), voice.ToString());
    }
}
