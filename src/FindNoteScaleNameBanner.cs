/*
 * Sets a label's text and fades it in or out over TimeToShow seconds by driving a CanvasGroup's
 * alpha from a coroutine. ShowBanner and HideBanner each stop any running fade before starting
 * their own, so only one fade runs at a time. Each fade starts from fully hidden or fully shown,
 * whatever the current alpha is.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FindNoteScaleNameBanner: MonoBehaviour
{
	public const float TimeToShow = 0.5f;

	public Text NameText;
	public CanvasGroup CanvasGroup;

	private float elapsedTime;
	private IEnumerator showRoutine;


	public void Initialize(string p)
	{
		CanvasGroup.alpha = 0;
		NameText.text = p;
	}

	void StopAllAnimations()
	{
		// showRoutine is cleared when a fade finishes, so coroutines are only stopped while a fade
		// is still running.
		if (showRoutine != null)
		{
			StopAllCoroutines();
			showRoutine = null;
		}
	}

	public void ShowBanner()
	{
		StopAllAnimations();

		showRoutine = ShowFeedbackRoutine();
		StartCoroutine(showRoutine);
	}

	public void HideBanner()
	{
		StopAllAnimations();

		showRoutine = HideFeedbackRoutine();
		StartCoroutine(showRoutine);
	}

	private IEnumerator ShowFeedbackRoutine()
	{
		elapsedTime = 0;

		while (elapsedTime < TimeToShow)
		{
			elapsedTime += Time.smoothDeltaTime;
			// The last frame can push elapsedTime past TimeToShow, so the ratio is clamped to 1.
			CanvasGroup.alpha = Mathf.Clamp(elapsedTime / TimeToShow, 0, 1);
			yield return null;
		}
		// Snaps to exactly 1, because the loop can exit with the alpha slightly below it.
		CanvasGroup.alpha = 1;
		showRoutine = null;
	}

	private IEnumerator HideFeedbackRoutine()
	{
		elapsedTime = 0;

		while (elapsedTime < TimeToShow)
		{
			elapsedTime += Time.smoothDeltaTime;
			CanvasGroup.alpha = 1-Mathf.Clamp(elapsedTime / TimeToShow, 0, 1);
			yield return null;
		}
		CanvasGroup.alpha = 0;
		showRoutine = null;
	}
}
