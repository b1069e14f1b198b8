/*
 * Moves one highlight bar to follow whichever button rect it was last given, and unfocuses the
 * previous button through the callback that button registered. Highlight and UpdatePositions set
 * the target x and width from the button. Each frame, Update re-reads those targets and steps the
 * bar's position and width toward them with Interpolation.Step. Clear calls the stored callback
 * and snaps the bar back to the position and width captured in Awake.
 */
using System;
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonHighlight : MonoBehaviour
{
    /// <summary>
    /// Extra space around text buttons. With a text child, the target width grows by 20 (10 on each
    /// side), or x shifts left by 10 when an enabled RectLimitedGradient is present.
    /// </summary>
    private const int TextPadding = 10;

    private RectTransform rectTransform;
    private float targetPositionX;
    private float defaultPositionX;
    private float targetWidth;
    private float defaultWidth;
    private Action unfocusCallback;
    private RectTransform highlightedTransform;

    /// <summary>
    /// True while the bar still has to travel left, meaning its current x is greater than the
    /// target.
    /// </summary>
    public bool MovingLeft
    {
        get
        {
            return rectTransform != null && rectTransform.position.x > targetPositionX;
        }
    }

    void Awake()
    {
        rectTransform = transform as RectTransform;
        defaultPositionX = rectTransform.position.x;
        defaultWidth = rectTransform.sizeDelta.x;
    }

    public void Highlight(RectTransform transform, Action unfocusCallback) {
        this.highlightedTransform = transform;
        if (this.unfocusCallback != null)
        {
            // Unfocuses the button that held the highlight before the new callback replaces it.
            this.unfocusCallback();
        }
        this.unfocusCallback = unfocusCallback;
        UpdatePositions();
    }

    public void Clear() {
        if (unfocusCallback != null)
        {
            unfocusCallback();
            unfocusCallback = null;
        }

        // The position is snapped rather than eased. Update still re-derives targets from
        // highlightedTransform each frame, so these defaults hold only while that transform is
        // null or inactive.
        targetPositionX = defaultPositionX;
        targetWidth = defaultWidth;

        if (rectTransform != null)
        {
            rectTransform.position = new Vector2(
                defaultPositionX, this.rectTransform.position.y);
            rectTransform.sizeDelta = new Vector2(
                targetWidth, this.rectTransform.sizeDelta.y);
        }
    }
    
    void Update () {
        // Re-reading targets every frame lets the bar follow buttons whose layout keeps moving,
        // such as areas that are expanding.
        UpdatePositions();

        var newPosXOrNull = Interpolation.Step(this.rectTransform.position.x, targetPositionX);
        // A step is only applied when Interpolation.Step returns a value.
        if (newPosXOrNull.HasValue)
        {
            this.rectTransform.position = new Vector2(newPosXOrNull.Value, this.rectTransform.position.y);
        }

        var newSizeXOrNull = Interpolation.Step(this.rectTransform.sizeDelta.x, targetWidth);
        if (newSizeXOrNull.HasValue)
        {
            this.rectTransform.sizeDelta = new Vector2(newSizeXOrNull.Value, this.rectTransform.sizeDelta.y);
        }
    }

    void UpdatePositions()
    {
        // A missing or inactive button leaves the previous targets in place.
        if (this.highlightedTransform == null ||
            !this.highlightedTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        targetPositionX = this.highlightedTransform.position.x;
        targetWidth = this.highlightedTransform.sizeDelta.x;

        var text = this.highlightedTransform.GetComponentInChildren<Text>();
        if (text != null)
        {
            var rectLimitedGradient = 
                this.highlightedTransform.GetComponentInChildren<RectLimitedGradient>();
            if (rectLimitedGradient != null && rectLimitedGradient.enabled)
            {
                targetPositionX = targetPositionX - TextPadding;
            }
            else
            {
                // For example, a text button at x 200 and 80 wide gives a target width of 100.
                // With an enabled gradient, it gives x 190 instead and keeps the width at 80.
                targetWidth = targetWidth + TextPadding * 2;
            }
        }
    }
}
