/*
 * Success screen for the tuner: Show opens it, stores the callback and starts a coroutine that
 * loops a success sound, plays an end sound and, 0.2 seconds later, a level sound. Close stops
 * that coroutine, disposes the looping clip and then runs the callback.
 */
using System.Collections;
using System;
using UnityEngine;

/// <summary>
/// Displays success for achieving states in the tuner.
/// </summary>
public class TuningSuccessMenuPage : AnimatedMenuPage<TuningSuccessMenuPage>
{
    public EvaluationMenuSounds Sounds;

    private NativeAudioClip tuningSuccessSound;

    private Action callback;

    public static void Show(Action callback)
    {
        CreateInstance();
        Instance.ShowInstance(callback);
    }

    private void ShowInstance(Action callback)
    {
        Open();
        this.callback = callback;

        StartCoroutine(TuningSuccessCoroutine());
    }

    protected override void Close()
    {
        base.Close();

        // Closing within 0.2 seconds of opening stops the coroutine before the level sound plays.
        StopAllCoroutines();

        Disposable.SafeDispose(ref tuningSuccessSound);

        if (callback != null)
        {
            callback();
        }
    }

    private IEnumerator TuningSuccessCoroutine()
    {
        tuningSuccessSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.SES_SuccessLoop);
        tuningSuccessSound.Play(PrivarenSettings.SoundEffectVolume, loop: true);
        
        Sounds.PlayEndSound();
        yield return new WaitForSeconds(0.2f);

        Sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Privaren);
    }
}
