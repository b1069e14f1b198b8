using System;
using System.Collections.Generic;

/// <summary>
/// The sounds of an end screen: a jingle followed by its loop (success, normal or fail), and the
/// voice that comments on the result, spoken after a delay. Clips are loaded on first use and
/// stopped by Reset.
/// </summary>
public class EndScreenSounds
{
    private readonly Dictionary<SoundClips.ClipId, NativeAudioClip> clips = new Dictionary<SoundClips.ClipId, NativeAudioClip>();

    private NativeAudioClip GetClip(SoundClips.ClipId id)
    {
        NativeAudioClip clip;
        if (!clips.TryGetValue(id, out clip))
        {
            if (AudioEngine.Instance == null)
            {
                return null;
            }
            clip = AudioEngine.Instance.LoadSoundClip(id);
            clips[id] = clip;
        }
        return clip;
    }

    /// <summary>Loads the jingles and loops ahead of use, so the first result plays at once.</summary>
    public void LoadClips()
    {
        foreach (var id in new[] { SoundClips.ClipId.SES_FailSound, SoundClips.ClipId.SES_FailLoop, SoundClips.ClipId.SES_NormalLoop,
                                   SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_SuccessLoop })
        {
            GetClip(id);
        }
    }

    /// <summary>Stops the loaded clips and lets them go; later use loads them again.</summary>
    public void UnloadClips()
    {
        Reset();
        clips.Clear();
    }

    public void PlayVoice(Voiceovers.Voice voice, float delaySeconds)
    {
        var clip = GetClip(voice.ToClipId());
        if (clip != null)
        {
            clip.PlayDelayed(TimeSpan.FromSeconds(delaySeconds), 1f, false, true);
        }
    }

    private void PlayJingleAndLoop(SoundClips.ClipId jingle, SoundClips.ClipId loop)
    {
        Reset();
        var jingleClip = GetClip(jingle);
        var loopClip = GetClip(loop);
        if (jingleClip != null)
        {
            jingleClip.Play(1f, false, true);
        }
        if (loopClip != null)
        {
            loopClip.PlayDelayed(jingleClip != null ? jingleClip.Length : TimeSpan.Zero, 1f, true, true);
        }
    }

    public void PlayFailSounds()
    {
        PlayJingleAndLoop(SoundClips.ClipId.SES_FailSound, SoundClips.ClipId.SES_FailLoop);
    }

    public void PlayNormalSounds()
    {
        Reset();
        var loopClip = GetClip(SoundClips.ClipId.SES_NormalLoop);
        if (loopClip != null)
        {
            loopClip.Play(1f, true, true);
        }
    }

    public void PlaySuccessSounds()
    {
        PlayJingleAndLoop(SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_SuccessLoop);
    }

    public void Reset()
    {
        foreach (var clip in clips.Values)
        {
            if (clip != null)
            {
                clip.Stop();
            }
        }
    }
}
