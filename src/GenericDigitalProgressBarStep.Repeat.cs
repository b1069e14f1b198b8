/*
 * Shows or hides one progress step, by fading its CanvasGroup when it has one or by activating the
 * GameObject otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GenericDigitalProgressBarStep : MonoBehaviour
{
    CanvasGroup canvasGroup;
    Tweener tweener;
    bool isVisible = true;

    public void Toggle(bool visible, bool animated = true)
    {
        // isVisible starts true, so a first Toggle(true) does nothing.
        if (visible == isVisible) {
            return;
        }

        OnToggled(visible, animated);
        isVisible = visible;
    }

    protected virtual void OnToggled(bool visible, bool animated)
    {
        if (canvasGroup == null) {
            gameObject.SetActive(visible);
            return;
        }

        if (!animated) {
            // The object stays active even when hidden, so a later fade can be seen.
            gameObject.SetActive(true);
            canvasGroup.alpha = visible ? 1 : 0;
            return;
        }

        // Killing the running tween keeps an earlier fade from overriding this one.
        if (tweener != null) {
            tweener.Kill();
        }

        tweener = canvasGroup.DOFade(visible ? 1 : 0, 0.25f);
    }

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        if (isVisible) {
            gameObject.SetActive(true);
        }
    }
}
