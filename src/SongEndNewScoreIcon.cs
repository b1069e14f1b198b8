/*
 * Pops in a highscore badge: it starts at zero scale, waits the given delay, plays the highscore
 * sound and grows along a Hermite curve; disabling it restores full scale.
 */
using System.Collections;
using Drasaren.DSPUtilities;
using UnityEngine;

public class SongEndNewScoreIcon : MonoBehaviour
{
	private void Awake()
	{
		base.transform.localScale = Vector3.zero;
	}

	private void OnDisable()
	{
		base.transform.localScale = Vector3.one;
	}

	public void Show(float delay)
	{
		base.StartCoroutine(ScaleRoutine(delay));
	}

	private IEnumerator ScaleRoutine(float delay)
	{
		base.transform.localScale = Vector3.zero;
		yield return new WaitForSeconds(delay);
		AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.SES_Highscore).Play();
		float timer = 0f;
		while (timer < 1f)
		{
			// Doubling the step makes the 0-to-1 timer finish in about 0.5 s.
			timer += Time.smoothDeltaTime * 2f;
			timer = Mathf.Clamp(timer, 0f, 1f);
			float scale = Interpolation.Hermite(0f, 0f, 1f, -1f, timer);
			base.transform.localScale = new Vector3(scale, scale, 1f);
			yield return null;
		}
	}
}
