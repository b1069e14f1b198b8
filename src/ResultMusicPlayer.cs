/*
 * Plays result-screen music as an intro clip followed by a looping clip, plus a separate one-shot
 * sound after a delay. Each public music call disposes any previous music, then starts a coroutine
 * on the shared runner that waits 0.1 s, loads both clips, plays the intro once and starts the
 * loop partway through it. Delayed sounds keep their own clip and coroutine, and Stop releases
 * both sets.
 */
using System.Collections;
using UnityEngine;

public class ResultMusicPlayer
{
    private Coroutine musicRoutine;

    private Coroutine delayedSoundRoutine;

    private NativeAudioClip introClip;

    private NativeAudioClip loopClip;

    private NativeAudioClip delayedClip;

    public void PlaySuccessMusic()
    {
        PlayResultMusic(SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_SuccessLoop);
    }

    public void PlayFailMusic()
    {
        // Fail music starts its loop at 60% of the intro instead of the default 70%.
        PlayResultMusic(SoundClips.ClipId.SES_FailSound, SoundClips.ClipId.SES_FailLoop, 0.6f);
    }

    public void PlayNormalMusic()
    {
        PlayResultMusic(SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_NormalLoop);
    }

    private void PlayResultMusic(SoundClips.ClipId introSound, SoundClips.ClipId loopSound, float loopStartFraction = 0.7f)
    {
        // Stopping first keeps an earlier routine from starting its loop over the new music, and
        // releases the old clips before new ones load.
        StopMusic();
        musicRoutine = CoroutineRunner.Instance.StartCoroutine(PlayMusicRoutine(introSound, loopSound, loopStartFraction));
    }

    private IEnumerator PlayMusicRoutine(SoundClips.ClipId introSound, SoundClips.ClipId loopSound, float loopStartFraction = 0.7f)
    {
        // The advertisement check runs once, before any clip loads, so nothing plays if the page
        // is showing then.
        if (InterpolatedMenuPage<AdvertisementMenuPage>.Visible.Value)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.1f);
        AudioEngine instance = AudioEngine.Instance;
        introClip = SoundClips.LoadSoundClip(instance, introSound);
        loopClip = SoundClips.LoadSoundClip(instance, loopSound);
        introClip.Play(1f, false);
        // For a 2 s intro at 0.7 the loop starts after 1.4 s, overlapping the intro's last 0.6 s.
        yield return new WaitForSeconds((float)introClip.Length.TotalSeconds * loopStartFraction);
        loopClip.Play(1f, true);
    }

    public void PlayDelayedSound(SoundClips.ClipId sound, float delay)
    {
        // A delayed sound that is still playing makes the new request return with nothing done; a
        // finished one is disposed before its replacement loads.
        if (delayedClip != null)
        {
            if (delayedClip.IsPlaying)
            {
                return;
            }

            delayedClip.Dispose();
        }

        delayedClip = SoundClips.LoadSoundClip(AudioEngine.Instance, sound);
        delayedSoundRoutine = CoroutineRunner.Instance.StartCoroutine(DelayedSoundRoutine(delay));
    }

    private IEnumerator DelayedSoundRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Here the advertisement check runs after the wait, so a page that opened during the delay
        // still suppresses the sound.
        if (delayedClip != null && !InterpolatedMenuPage<AdvertisementMenuPage>.Visible.Value)
        {
            delayedClip.Play();
        }
    }

    public void Stop()
    {
        // Each routine stops before its clips are disposed, so neither one touches a released
        // clip.
        StopMusic();

        if (delayedSoundRoutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(delayedSoundRoutine);
            delayedSoundRoutine = null;
        }

        Disposable.SafeDispose(ref delayedClip);
    }

    private void StopMusic()
    {
        if (musicRoutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(musicRoutine);
            musicRoutine = null;
        }

        NativeHelpers.SafeDispose(ref introClip);
        NativeHelpers.SafeDispose(ref loopClip);
    }
}
