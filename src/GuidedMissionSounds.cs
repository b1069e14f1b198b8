/// <summary>
/// The voice-overs of the guided mission page: the mission was finished, progress was made on it,
/// its gold was reached. One plays at a time, at the sound-effect volume; Stop silences it.
/// </summary>
public class GuidedMissionSounds
{
    private NativeAudioClip playing;

    public void FinishMissionVO()
    {
        Play(SoundClips.ClipId.VoiceOver_MissionComplete);
    }

    public void ContinueMissionVO()
    {
        Play(SoundClips.ClipId.VoiceOver_Great);
    }

    public void GoldMissionVO()
    {
        Play(Voiceovers.Voice.SES_Perfect.ToClipId());
    }

    public void Stop()
    {
        if (playing != null)
        {
            playing.Stop();
            playing = null;
        }
    }

    private void Play(SoundClips.ClipId id)
    {
        Stop();
        if (AudioEngine.Instance == null)
        {
            return;
        }
        playing = AudioEngine.Instance.LoadSoundClip(id);
        if (playing != null)
        {
            playing.Play(PrivarenSettings.SoundEffectVolume, false, true);
        }
    }
}
