/*
 * A tappable speaker control that forwards pointer presses to the level, plays a short pulse on
 * its circles, and runs a countdown. The countdown is drawn as a fill image that drains from full
 * to empty over SecondsToTimeout and then calls level.CountdownOver. PauseCountDown freezes the
 * countdown in place. Pausing with an offset also winds the elapsed time back. Reset stops
 * whichever coroutines were started.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FindNoteSpeaker : FindNoteComponent, IPointerDownHandler
{
	private const float AnimationSpeed = 10;

	private bool paused = false;
	private float elapsedTime;

	public Image FillMaskImage;
	public Image BGImage;
	public GameObject OuterCircle;
	public GameObject InnerCircle;


	private IEnumerator fillRoutine;
	private IEnumerator playRoutine;


	private readonly Vector3 shrinkScale = new Vector3(.98f, .98f);
	private readonly Vector3 growScale = new Vector3(1.05f, 1.05f);
	/// <summary>
	/// Default countdown length, which Initialize replaces with the caller's value.
	/// </summary>
	float SecondsToTimeout = 5.0f;

	public void Initialize(FindNoteLevel l, float secondsToTimeout)
	{
		base.Initialize(l);

		FillMaskImage.fillAmount = 0;

		this.SecondsToTimeout = secondsToTimeout;
	}

	public override void Reset()
	{
		if (fillRoutine != null)
		{
			StopCoroutine(fillRoutine);
		}

		if (playRoutine != null)
		{
			StopCoroutine(playRoutine);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		level.SpeakerClicked();
	}

	public void StartPlayAnimation()
	{
		if (playRoutine != null)
		{
			StopCoroutine(playRoutine);
		}
		playRoutine = PlayAnimationRoutine();
		StartCoroutine(playRoutine);
	}

	public void StartCountdown()
	{
		paused = false;
		if (fillRoutine != null)
		{
			StopCoroutine(fillRoutine);
		}
		fillRoutine = FillTimerRoutine();
		StartCoroutine(fillRoutine);
	}

	public void PauseCountDown(bool pause, float elapsedTimeOffset = 0f)
	{
		paused = pause;

		if (pause)
		{
			// Winds the countdown back, floored at zero. For example, with 3 s elapsed, an offset
			// of 1 leaves 2 s and an offset of 5 leaves 0.
			elapsedTime = Mathf.Max(0f, elapsedTime - elapsedTimeOffset);
		}
	}


	private IEnumerator PlayAnimationRoutine()
	{
		var e = 0f;

		var a = Vector3.one;
		var b = shrinkScale;

		var c = Vector3.one;
		var d = growScale;

		// The first pass scales the inner circle down to shrinkScale and the outer circle up to
		// growScale. The second pass returns both to one. At AnimationSpeed 10, each pass takes
		// about 0.1 s.
		for (var i = 0; i < 2; i++)
		{
			while (e < 1)
			{
				e += Time.smoothDeltaTime * AnimationSpeed;
				e = Mathf.Clamp(e, 0f, 1f);
				var aa = Vector3.Lerp(a, b, e);
				var ab = Vector3.Lerp(c, d, e);
				InnerCircle.transform.localScale = aa;
				OuterCircle.transform.localScale = ab;
				yield return null;
			}
			a = shrinkScale;
			b = Vector3.one;
			c = growScale;
			d = Vector3.one;
			e = 0f;
		}

		InnerCircle.transform.localScale = Vector3.one;
		OuterCircle.transform.localScale = Vector3.one;
	}

	private  IEnumerator FillTimerRoutine()
	{
		var f = 0f;
		elapsedTime = 0f;

		while (f < 1)
		{
			// While paused, the routine yields without adding time, so the fill stays where it is.
			while (paused)
			{
				yield return null;
			}

			elapsedTime += Time.smoothDeltaTime;
			// With SecondsToTimeout 5 and 2 s elapsed, f is 0.4 and the mask shows 0.6.
			f = elapsedTime <= 0f ? 0f : elapsedTime / SecondsToTimeout;
			f = Mathf.Clamp(f, 0f, 1f);
			FillMaskImage.fillAmount = 1 - f;
			yield return null;
		}
		FillMaskImage.fillAmount = 0;
		level.CountdownOver();
	}
}
