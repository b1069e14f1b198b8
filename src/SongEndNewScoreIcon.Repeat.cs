/*
 * Pops the new-highscore icon: Awake hides it at zero scale, and Show waits, plays the highscore
 * sound, then grows it to full size with Hermite easing. OnDisable restores full scale.
 */
using System.Collections;
using Drasaren.DSPUtilities;
using UnityEngine;

public class SongEndNewScoreIcon : MonoBehaviour
{
	private void Awake()
	{
		transform.localScale = Vector3.zero;
	}

	private void OnDisable()
	{
		// so that it's consistant when re-showing
		transform.localScale = Vector3.one;
	}

	public void Show(float delay)
	{
		StartCoroutine(ScaleRoutine(delay));
	}

	private IEnumerator ScaleRoutine(float delay)
	{
		transform.localScale = Vector3.zero;

		yield return new WaitForSeconds(delay);

		AudioEngine.Instance.Find(AudioEngineExtensions.SFX.SES_Highscore).Play(PreferencesClass.SoundEffectVolume);

		var currentProgress = 0f;

		while(currentProgress < 1f)
		{
			// Doubling the frame time makes the pop last about half a second.
			currentProgress += Time.smoothDeltaTime * 2f;
			currentProgress = Mathf.Clamp(currentProgress, 0f, 1f);

			var scale = Interpolation.Hermite(0f, 0f, 1f, -1f, currentProgress);

			transform.localScale = new Vector3(scale, scale, 1f);
			yield return null;
		}
	}
}
