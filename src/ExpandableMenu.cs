/*
 * Expands and collapses a UI panel in three steps: it fades one set of canvas groups out, animates
 * a LayoutElement's minHeight between a collapsed and an expanded height, then fades the other set
 * in. Start records the collapsed height and shows only the pre-expansion content.
 * ToggleExpandedState starts ExpandRoutine, whose expanding flag blocks further toggles until it
 * ends. Pointer enter and exit set a flag that Update reads to collapse on the next left click
 * made outside the panel. While expanded, Update keeps the height in step with the layout group's
 * minimum height.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExpandableMenu : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Drives both the fades and the height animation, where smoothing advances by about 10 * 0.5 =
    /// 5 per second, so a height change takes roughly 0.2 seconds.
    /// </summary>
    private const float TransitionSpeed = 10f;

    public CanvasGroup[] contentBeforeExpanding;
    public CanvasGroup[] contentAfterExpanding;
    public UnityEngine.Events.UnityEvent onCollapse;
    public LayoutElement layoutElement;
    public VerticalLayoutGroup layoutGroup;
    public float expandedOffset;
    public bool collapseOnClickOutside;

    /// <summary>
    /// Set only on pointer exit when collapseOnClickOutside is on and cleared on re-enter, so a
    /// click inside the panel does not collapse it.
    /// </summary>
    private bool collapseOnNextClick;
    private bool expanding;
    private bool expanded;

    private float collapsedHeight;
    private float expandedHeight;

    void Start()
    {
        for (int i = 0; i < contentBeforeExpanding.Length; i++)
        {
            contentBeforeExpanding[i].alpha = 1f;
            contentBeforeExpanding[i].gameObject.SetActive(true);
        }
        for (int i = 0; i < contentAfterExpanding.Length; i++)
        {
            contentAfterExpanding[i].alpha = 0f;
            contentAfterExpanding[i].gameObject.SetActive(false);
        }

        if (layoutElement != null)
        {
            collapsedHeight = layoutElement.minHeight;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        collapseOnNextClick = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (collapseOnClickOutside)
        {
            collapseOnNextClick = true;
        }
    }

    void Update()
    {
        if (expanded && collapseOnNextClick && Input.GetMouseButtonDown(0))
        {
            ToggleExpandedState();
        }

        if (expanded && layoutElement != null && layoutGroup != null)
        {
            // For example, collapsed 80, offset 20 and group minimum 300 give 400; minHeight is
            // written only when this value changes, not every frame.
            float lastMeasuredExpandedSize = collapsedHeight + expandedOffset + layoutGroup.minHeight;

            if (expandedHeight != lastMeasuredExpandedSize) {
                expandedHeight = lastMeasuredExpandedSize;
                layoutElement.minHeight = lastMeasuredExpandedSize;
            }
        }
    }

    void OnEnable()
    {
        // Disabling the object stops its coroutines and leaves expanding set; because expanded
        // changes only at the routine's end, !expanded restarts the interrupted transition in the
        // same direction.
        if (expanding)
        {
            StartCoroutine(ExpandRoutine(!expanded));
        }
    }

    public void ToggleExpandedState()
    {
        // Ignores toggles mid-transition, and skips inactive objects because Unity cannot start a
        // coroutine on them.
        if (expanding || !this.isActiveAndEnabled) return;
        StartCoroutine(ExpandRoutine(!expanded));
    }

    private void CalculateExpandedHeight()
    {
        // Adds the minHeight of each active child that has a LayoutElement; for example, collapsed
        // 80, offset 20 and children of 100 and 150 give 350.
        expandedHeight = collapsedHeight + expandedOffset;

        if (layoutGroup == null) return;

        foreach (Transform child in layoutGroup.transform)
        {
            if (!child.gameObject.activeSelf) continue;
            LayoutElement element = child.GetComponent<LayoutElement>();
            if (element != null) {
                expandedHeight += element.minHeight;
            }
        }
    }

    IEnumerator ExpandRoutine(bool doExpand)
    {
        CalculateExpandedHeight();

        expanding = true;

        CanvasGroup[] before = doExpand ? contentBeforeExpanding : contentAfterExpanding;

        bool shouldWait = false;
        // Fades out whichever set is currently visible, and each group is deactivated in the
        // fade's completion callback, which checks for null because the group may be destroyed
        // before the fade ends.
        for (int i = 0; i < before.Length; i++)
        {
            CanvasGroup content = before[i];
            content.FadeOut(TransitionSpeed, () => {
                if (content != null) {
                    content.gameObject.SetActive(false);
                }
            });
            shouldWait = true;
        }

        if (shouldWait)
        {
            // The short wait, taken only when something is fading, lets the fade-out start before
            // the height begins to move.
            yield return new WaitForSeconds(0.1f);
        }

        // When both heights are equal there is nothing to animate, so this step is skipped.
        if (layoutElement != null && expandedHeight != collapsedHeight)
        {
            float smoothing = 0f;
            // Starting from the current minHeight rather than a stored height lets the animation
            // begin from wherever Update or a previous run left it.
            float startHeight = layoutElement.minHeight;
            float endHeight = doExpand ? expandedHeight : collapsedHeight;

            while (smoothing < 1f)
            {
                smoothing += Time.smoothDeltaTime * TransitionSpeed * 0.5f;
                // Clamping makes the last frame land exactly on endHeight and ends the loop.
                smoothing = Mathf.Clamp(smoothing, 0f, 1f);
                layoutElement.minHeight = Mathf.Lerp(startHeight, endHeight, smoothing);
                yield return null;
            }
        }

        // The collapse event fires once the height has reached the collapsed value, before the
        // pre-expansion content fades back in.
        if (!doExpand && onCollapse != null)
        {
            onCollapse.Invoke();
        }

        CanvasGroup[] after = doExpand ? contentAfterExpanding : contentBeforeExpanding;
        for (int i = 0; i < after.Length; i++)
        {
            after[i].gameObject.SetActive(true);
            after[i].FadeIn(TransitionSpeed, null);
        }

        expanding = false;
        // Updated only here, so OnEnable can tell the direction of an interrupted run.
        expanded = doExpand;
    }
}
