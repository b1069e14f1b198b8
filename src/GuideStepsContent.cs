/*
 * Runs a list of guide steps over a dimmed overlay and reports through an observable when all of
 * them are done. Show resets state and starts the first step. Each step runs as a coroutine that
 * fades the old popup, runs the step's action, cuts a hole in the blockers around the target, then
 * shows and places the popup. NextStep moves on. Once the index passes the end, the subject
 * completes and the whole object is destroyed.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class GuideStepsContent : MonoBehaviour
{
	private const float TransitionFadeDelay = 0.5f;
	/// <summary>
	/// Padding added to the target's width and height for the hole, 10 units on each side.
	/// </summary>
	private const float BlockerHorizontalRelief = 20f;
	private const float BlockerVerticalRelief = 20f;

	[SerializeField] private CanvasGroup blockerCanvasGroup;
	[SerializeField] private GuidePopup guidePopup;
	[SerializeField] private RectTransform topBlocker;
	[SerializeField] private RectTransform leftBlocker;
	[SerializeField] private RectTransform rightBlocker;
	[SerializeField] private RectTransform bottomBlocker;
	[SerializeField] private RectTransform centerBlocker;
	[SerializeField] private Button continueButton;

	private List<GuideStep> steps;
	private int stepIndex;
	/// <summary>
	/// A new subject is made on every Show, so observers from an earlier Show never see later runs.
	/// </summary>
	private Subject<Unit> completeSubject;

	/// <summary>What the dimmed background lets through: nothing, or clicks on the highlighted object.</summary>
	public enum BackgroundType
	{
		All,
		HighlightsClickable
	}

	/// <summary>
	/// Shows the steps with the popup in the given look; with HighlightsClickable the hole over the
	/// highlighted object lets its clicks through.
	/// </summary>
	public IObservable<Unit> Show (List<GuideStep> steps, GuidePopup.GuidePopupType popupType, BackgroundType backgroundType = BackgroundType.All)
	{
		guidePopup.PopupType = popupType;
		var centre = centerBlocker.GetComponent<Image>();
		if (centre != null)
		{
			// Leaving the centre blocker as a raycast target makes the hole block clicks too. Only
			// this overload sets it; the plain Show leaves it as it was.
			centre.raycastTarget = backgroundType != BackgroundType.HighlightsClickable;
		}
		return Show(steps);
	}

	public IObservable<Unit> Show (List<GuideStep> steps)
	{
		completeSubject = new Subject<Unit>(); 
		Initialize(steps);
		ShowStep();
		// An empty list makes ShowStep call Close before this returns, so completion fires before
		// the caller receives the observable.
		return completeSubject;
	}

	private void Close()
	{
		completeSubject.OnCompleted();
		DestroyObject(gameObject);
	}

	private void Initialize (List<GuideStep> steps)
	{
		this.steps = steps;
		this.stepIndex = 0;

		CanvasGroupHelper.SetAlpha(blockerCanvasGroup, 0f);
		// The overlay and popup start hidden; SetBlockersToHighlight shows the overlay once the
		// first step has a target.
		guidePopup.Hide(immediately: true);
	}

	private void ShowStep ()
	{
		// The continue button stays off for the whole transition, so NextStep can't be triggered
		// twice during one step.
		continueButton.interactable = false;

		if (stepIndex >= steps.Count)
		{
			Close ();
			return;
		}

		StartCoroutine (StepTransition());
	}

	public void NextStep ()
	{
		continueButton.interactable = false;

		stepIndex++;
		ShowStep();
	}

	private void SetBlockersToHighlight (GameObject target)
	{
		CanvasGroupHelper.SetAlpha(blockerCanvasGroup, 1f);

		var rect = target.GetComponent<RectTransform>();
		var worldCorners = new Vector3[4];
		rect.GetWorldCorners (worldCorners);

		// The average of the four world corners is the target's centre, whatever its pivot.
		Vector3 targetpos = worldCorners.Aggregate((current, wc) => wc + current) / worldCorners.Length;

		leftBlocker.transform.position = targetpos;
		topBlocker.transform.position = targetpos;
		rightBlocker.transform.position = targetpos;
		bottomBlocker.transform.position = targetpos;
		centerBlocker.transform.position = targetpos;

		// A 100 by 40 target gives a hole of 120 by 60.
		float targetWidth = rect.rect.width + BlockerHorizontalRelief;
		float targetHeight = rect.rect.height + BlockerVerticalRelief;

		UIRectTransformUtility.SetSizeDeltaX(centerBlocker, targetWidth);
		UIRectTransformUtility.SetSizeDeltaY(centerBlocker, targetHeight);

		UIRectTransformUtility.SetSizeDeltaX(topBlocker, targetWidth);
		UIRectTransformUtility.SetSizeDeltaX(bottomBlocker, targetWidth);

		// Each side blocker, already centred on the target, moves out by half its own width plus
		// half the hole. A 1000-wide left blocker with the 120 hole moves 560 left, so if its
		// pivot is centred its right edge meets the hole's left edge.
		UIRectTransformUtility.SetAnchoredPositionX(leftBlocker, leftBlocker.anchoredPosition.x - leftBlocker.rect.width / 2 - (targetWidth / 2));
		UIRectTransformUtility.SetAnchoredPositionX(rightBlocker, rightBlocker.anchoredPosition.x + rightBlocker.rect.width / 2 + (targetWidth / 2));
		UIRectTransformUtility.SetAnchoredPositionY(topBlocker, topBlocker.anchoredPosition.y + topBlocker.rect.height / 2 + (targetHeight / 2));
		UIRectTransformUtility.SetAnchoredPositionY(bottomBlocker, bottomBlocker.anchoredPosition.y - bottomBlocker.rect.height / 2 - (targetHeight / 2));
	}

	private IEnumerator StepTransition()
	{
		// Later steps fade the old popup out and wait for it; the first step waits one frame
		// instead.
		if (stepIndex > 0)
		{
			guidePopup.Hide();
			yield return new WaitForSeconds(TransitionFadeDelay);
		}
		else
		{
			yield return null;
		}

		if (steps[stepIndex].HighlightedObject != null)
		{
			if (steps[stepIndex].Action != null)
			{
				steps[stepIndex].Action();

				// The wait only applies when an action ran; steps without an action go straight
				// on.
				if (steps[stepIndex].DelayActionInvoke)
					yield return new WaitForSeconds(1.5f);
			}

			SetBlockersToHighlight(steps[stepIndex].HighlightedObject);
			guidePopup.Show(steps[stepIndex].Message);

			guidePopup.RePosition(
				steps[stepIndex].HighlightedObject, 
				GetComponent<RectTransform>(), 
				steps[stepIndex].MessagePosition);

			yield return new WaitForSeconds(TransitionFadeDelay);
			continueButton.gameObject.SetActive(true);
			continueButton.interactable = true;
		}
		else
		{
			// A step with no highlighted object is skipped; NextStep starts a new coroutine for
			// the next index.
			NextStep();
		}
	}
}
