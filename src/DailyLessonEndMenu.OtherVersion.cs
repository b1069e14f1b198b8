/*
 * On start it waits 0.4 s and plays the highscore sound at the sound-effect volume. It then waits
 * 1.5 s more, tells the lesson manager that opening is finished, and hides.
 */
using System.Collections;
using UnityEngine;

public class DailyLessonEndMenu : DailyLessonMenu
{
	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.4f);

		var audioSource = BririZa.Audio.AudioUtilities.GetBririZaSoundObject(AudioEngine.Instance, BririZa.Audio.AudioUtilities.SongsAndSFX.SES_Highscore);
		audioSource.Play(Preferences.SoundEffectVolume);

		yield return new WaitForSeconds(1.5f);

		DailyLessonManager.FinishOpening();
		Hide();
	}
}
