/*
 * Shows a success page that plays a success sound and an end sound at once, then a level sound 0.2
 * seconds later; closing the page stops that sequence, disposes the success clip and runs the
 * callback the caller passed to Show.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class TuningSuccessMenuPage : AnimatedMenuPage<TuningSuccessMenuPage>
{
	private NativeAudioClip tuningSuccessSound;
	public EvaluationMenuSounds Sounds;

	private System.Action callback;

	public static void Show(System.Action callback)
	{
		MenuPage<TuningSuccessMenuPage>.CreateInstance(null).ShowInstance(callback);
	}

	private void ShowInstance(System.Action callback)
	{
		Open();
		// The callback is kept until Close, which is the only place it is run.
		this.callback = callback;
		StartCoroutine(TuningSuccessCoroutine());
	}

	protected override void Close()
	{
		base.Close();
		// Stopping the coroutine here means a close within the first 0.2 seconds also skips the
		// level sound.
		StopAllCoroutines();
		Disposable.SafeDispose<NativeAudioClip>(ref tuningSuccessSound);
		if (callback != null)
		{
			callback();
		}
    }

	private IEnumerator TuningSuccessCoroutine()
	{
		tuningSuccessSound = AudioEngine.Instance.LoadOtherAudio(OtherSoundEffects.SES_SuccessLoop);
		tuningSuccessSound.Play(SettingsManager.Get().SoundEffectVolume, true);
		Sounds.PlayEndSound();

		yield return new WaitForSeconds(0.2f);

		Sounds.PlayLevelSound(EvaluationMenuSounds.MenuSong.Privaren);

		yield break;
    }
}
