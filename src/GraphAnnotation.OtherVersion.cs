/*
 * A text annotation that fades in at a given position and fades out on Clear or after an optional
 * delay. Show ignores requests for the state it is already in, and each fade cancels the running
 * tween.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class GraphAnnotation : GraphComponent
{
    [SerializeField] private Text label;

    private CanvasGroup canvasGroup;
    private Tweener tweener;
    private Coroutine autoFadeCoroutine;
    private bool isVisible;

    public void Annotate(string text, Vector2 position, float? fadeOutAfterSeconds = null)
    {
        label.text = text;
        RectTransform.position = position;
        
        Show(true);
        
        // A new timed fade stops the earlier timer, so only the latest delay can hide the
        // annotation.
        if (fadeOutAfterSeconds.HasValue == true)
        {
            if (autoFadeCoroutine != null)
                StopCoroutine(autoFadeCoroutine);
            
            autoFadeCoroutine = this.WaitAndCall(fadeOutAfterSeconds.Value, () => { Show(false); });
        }
        
        //Must be called immediately so layouting doesn't get botched when annotation is placed under a rotated object
        LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
    }

    public void Clear()
    {
        Show(false);
    }

    /// <summary>
    /// Starts transparent and inactive, so the first Show fades in from nothing.
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }

    private void Show(bool visible)
    {
        if (isVisible == visible)
            return;
        
        Fade(visible? 1: 0);
        isVisible = visible;
    }

    /// <summary>
    /// Fading out deactivates the object only when the 0.25-second tween finishes; fading in
    /// activates it at once so the fade is visible.
    /// </summary>
    private void Fade(float endValue)
    {
        if (tweener != null)
            tweener.Kill();

        tweener = canvasGroup.DOFade(endValue, .25f);

        if (endValue <= 0)
        {
            tweener.OnComplete(() => gameObject.SetActive(false));
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
