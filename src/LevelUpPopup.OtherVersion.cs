/*
 * Modal page that animates a level indicator from an old level to a new one, then continues to a
 * certificate request or to the caller's callback. Show creates the page and stores the new level,
 * path and callback. The indicator snaps to the old level, and a coroutine later animates it to
 * the new one. Both the okay button and back navigation stop the coroutine before continuing.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UniRx;

public class LevelUpPopup : AnimatedMenuPage<LevelUpPopup>
{
	public AccumulatingLevelDisplayController LevelController;
	public EvaluationMenuSounds Sounds;
	public Text OkayButtonText;
	public Text PathText;
	public Text Headline;

	private Action callback;
	private NativeAudioClip levelUpSound;

	private int newLevel;
	private string syllabusPath;

	protected override void Awake()
	{
		base.Awake();
		// The sound is fetched and played when the page is first created, and it is released in
		// OnDestroy.
		levelUpSound = AudioEngine.Instance.GetBuiltInSoundEffect(BuiltInSoundEffects.BuiltInSound.SES_Highscore);
		levelUpSound.Play(Options.SoundEffectVolume, false, false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Disposable.SafeDispose(ref levelUpSound);
	}

	public static void Show(int oldLevel, int newLevel, string syllabusPath = null, Action callback = null)
	{
		CreateInstance();
		Instance.ShowInstance(oldLevel, newLevel, syllabusPath, callback);
	}

	private void ShowInstance(int oldLevel, int newLevel, string syllabusPath, Action callback)
	{
		Open();
		this.newLevel = newLevel;
		this.syllabusPath = syllabusPath;
		this.callback = callback;

		Headline.text = newLevel > 1 ? "Congratulations, you’ve reached a new level!" : "Entering the big leagues";
		PathText.text = SyllabusDisplayFormatter.GetLevelAndSyllabusPath(syllabusPath);
		// The label follows the same condition OkayButtonClicked uses to choose the certificate
		// branch.
		OkayButtonText.text = newLevel > 1 && !string.IsNullOrEmpty(syllabusPath) ? "Make my certificate" : "Okay";

		LevelController.Reset(oldLevel, animate: false);

		// Stops any animation still running from an earlier Show before starting a new one.
		StopAllCoroutines();
		StartCoroutine(LevelUpCoroutine());
		SingletonBehaviour<ProfileManager>.Instance.NotifyProfileChanges();
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		StopAllCoroutines();
		callback?.Invoke();
	}

	IEnumerator LevelUpCoroutine()
	{
		Sounds.PlayEndSound();
		yield return new WaitForSeconds(1.0f);
		LevelController.Reset(newLevel, animate: true);

		// Polls once per frame, so the level sound plays only after the animation finishes.
		while (LevelController.Animating)
		{
			yield return null;
		}

		Sounds.PlayLevelSound(EvaluationMenuSounds.AchievementSoundType.Privaren);
	}

	public void OkayButtonClicked()
	{
		StopAllCoroutines();
		Close();
		if (newLevel > 1 && !string.IsNullOrEmpty(syllabusPath))
		{
			// Requests the certificate for the level below the new one; reaching level 3, for
			// example, requests level 2.
			RequestCertificateMenuPage.Show("levelup", ProfileManager.CurrentInstrument, syllabusPath, newLevel - 1, callback);
		}
		else
		{
			callback?.Invoke();
		}
	}
}
