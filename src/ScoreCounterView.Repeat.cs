/*
 * Counts a score label from a start value to a target over about half a second, playing a looping
 * counter sound and scaling the label during the first and last quarters of the count.
 */
using System.Collections;
using DSPBase.Structs;
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.UI;
using DSP2;

public class ScoreCounterView : MonoBehaviour
{
	public Text ScoreLabel;

	private NativeAudioClip clip;

	private const float TargetScale = 1.3f;

	public void CountToValue(int targetValue, int startValue = 0, float delay = 0f)
	{
		ScoreLabel.text = startValue.ToString();
		// Equal values need no animation, and a coroutine cannot start on an inactive object.
		if (targetValue != startValue && base.gameObject.activeInHierarchy)
		{
			StartCoroutine(CountRoutine(targetValue, startValue, delay));
		}
	}

	private IEnumerator CountRoutine(int targetValue, int startValue, float delay)
	{
		yield return new WaitForSeconds(delay);
		Disposable.SafeDispose(ref clip);
		clip = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_ScoreCounter);
		clip.Play(1f, true);
		float num = 0f;
		while (num < 1f)
		{
			// Progress grows by twice the smoothed frame time, so reaching 1 takes about 0.5 s.
			num += Time.smoothDeltaTime * 2f;
			num = Mathf.Clamp(num, 0f, 1f);
			// The first quarter runs the Hermite curve forward from 0 to 1 and the last quarter
			// mirrors it from 1 to 0, leaving the scale unchanged in between.
			if (num < 0.25f)
			{
				float num2 = num * 4f;
				float num3 = Interpolation.Hermite(1f, 0f, TargetScale, -1.3f, num2);
				ScoreLabel.transform.localScale = new Vector3(num3, num3, 1f);
			}
			else if (num > 0.75f)
			{
				float num4 = 1f - (num - 0.75f) * 4f;
				float num5 = Interpolation.Hermite(1f, 0f, TargetScale, -1.3f, num4);
				ScoreLabel.transform.localScale = new Vector3(num5, num5, 1f);
			}
			// Counting 0 to 100 shows 50 at progress 0.5.
			ScoreLabel.text = Mathf.RoundToInt(Mathf.Lerp((float)startValue, (float)targetValue, num)).ToString();
			yield return null;
		}
		clip.Stop();
	}

	private void OnDisable()
	{
		// Releases the clip if the object is disabled mid-count.
		Disposable.SafeDispose(ref clip);
	}
}
