/*
 * Base for daily lesson menus. Initialize records the resting position, moves the panel 30 units
 * down and adds a transparent CanvasGroup. Show fades the panel in while easing it back up. Hide
 * fades it out and destroys it. Show needs Initialize first, because it uses the CanvasGroup and
 * cached transform that Initialize sets.
 */
using DG.Tweening;
using UnityEngine;

public abstract class DailyLessonMenu : MonoBehaviour
{
	protected const float TransitionDurationIn = 0.4f;
	protected const float TransitionDurationOut = 0.2f;

	private CanvasGroup canvasGroup;
	private RectTransform rectTransform;
	private Sequence transitionSequence;
	private Vector2 endPosition;

	public RectTransform RectTransform
	{
		get
		{
			// Cached on first access; Show reads the field directly, so it relies on this having
			// run.
			if (rectTransform == null)
			{
				rectTransform = GetComponent<RectTransform>();
			}

			return rectTransform;
		}
	}

	public virtual void Initialize()
	{
		endPosition = RectTransform.anchoredPosition;

		RectTransform.anchoredPosition = endPosition + Vector2.down * 30;

		canvasGroup = gameObject.AddComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
	}

	public void Show()
	{
		ClearOngoingTransition();

		transitionSequence
			.Append(canvasGroup.DOFade(1, TransitionDurationIn))
			.Join(rectTransform.DOAnchorPos(endPosition, TransitionDurationIn).SetEase(Ease.OutCubic));
	}

	public void Hide()
	{
		ClearOngoingTransition();
		// A menu that was never initialized, or is already invisible, is destroyed at once without
		// a fade.
		if (canvasGroup == null || canvasGroup.alpha <= 0)
		{
			Destroy(gameObject);
		}
		else
		{
			transitionSequence
				.Append(canvasGroup.DOFade(0, TransitionDurationOut))
				.OnComplete(() => { Destroy(gameObject); });
		}
	}

	private void ClearOngoingTransition()
	{
		if (transitionSequence != null)
		{
			// Killing a pending fade-out also drops its OnComplete, so calling Show after Hide
			// keeps the object alive.
			transitionSequence.Kill();
		}

		// A fresh sequence each time makes the next Append start on an empty timeline.
		transitionSequence = DOTween.Sequence();
	}
}
