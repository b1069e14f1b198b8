/*
 * Base for the daily lesson's state menus. Initialize records the layout position, shifts the menu
 * down and makes it transparent; Show fades it in and slides it back, and Hide fades it out and
 * then destroys it. Initialize must run before Show or Hide, because it creates the CanvasGroup
 * they animate.
 */
using DG.Tweening;
using UnityEngine;

/**
 * A menu representing a daily lesson block state.
 */
public abstract class DailyLessonMenu : MonoBehaviour {

    private const float TransitionDurationIn = 0.4f;

    private const float TransitionDurationOut = 0.2f;

    private CanvasGroup canvasGroup;

    private RectTransform rectTransform;

    private Sequence transitionSequence;

    private Vector2 endPosition;

    public RectTransform RectTransform {
        get {
            if (rectTransform == null) {
                rectTransform = GetComponent<RectTransform>();
            }

            return rectTransform;
        }
    }

    public virtual void Initialize() {
        endPosition = RectTransform.anchoredPosition;

        // Starts 30 units below its layout spot so that Show can slide it up to endPosition.
        RectTransform.anchoredPosition = endPosition + Vector2.down * 30;
        canvasGroup = gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
    }

    public virtual void Show() {
        ClearOngoingTransition();
        transitionSequence.Append(canvasGroup.DOFade(1, TransitionDurationIn))
            .Join(rectTransform.DOAnchorPos(endPosition, TransitionDurationIn).SetEase(Ease.OutCubic));
    }

    public virtual void Hide() {
        ClearOngoingTransition();
        transitionSequence.Append(canvasGroup.DOFade(0, TransitionDurationOut))
            .OnComplete(() => Destroy(gameObject));
    }

    /// <summary>
    /// Kills any running sequence so a Hide during Show, or the reverse, never runs two tweens at
    /// once. A killed Hide never reaches its destroy.
    /// </summary>
    private void ClearOngoingTransition() {
        if (transitionSequence != null) {
            transitionSequence.Kill();
        }

        transitionSequence = DOTween.Sequence();
    }
}
