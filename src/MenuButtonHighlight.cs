/*
 * Animates a highlight bar toward the focused button's position and width. Each Highlight call
 * unfocuses the previous owner through its stored callback before taking the new one.
 */
using UnityEngine;
using UnityEngine.UI;
using Drasaren.DSPUtilities;
using System;

public class MenuButtonHighlight : MonoBehaviour
{
    private const int TextPadding = 10;

    private RectTransform rectTransform;

    private float targetPositionX;
    private float defaultPositionX;

    private float targetWidth;
    private float defaultWidth;

    private Action unfocusCallback;
    private RectTransform highlightedTransform;

    public bool MovingLeft
    {
        // True while the bar's current x is right of its target.
        get { return rectTransform != null && rectTransform.position.x > targetPositionX; }
    }

    private void Awake()
    {
        rectTransform = transform as RectTransform;
        // The starting position and width are what Clear returns to.
        defaultPositionX = rectTransform.position.x;
        defaultWidth = rectTransform.sizeDelta.x;
    }

    public void Highlight(RectTransform pButton, Action pUnfocusCallback)
    {
        highlightedTransform = pButton;
        // Calls the old owner's Unfocus before storing the new callback, so the previous button
        // loses focus first.
        if (unfocusCallback != null)
        {
            unfocusCallback();
        }

        unfocusCallback = pUnfocusCallback;
        UpdatePositions();
    }

    public void Clear()
    {
        if (unfocusCallback != null)
        {
            unfocusCallback();
            unfocusCallback = null;
        }

        // Unlike Update, Clear jumps to the defaults immediately instead of interpolating.
        targetPositionX = defaultPositionX;
        targetWidth = defaultWidth;

        if (rectTransform != null)
        {
            rectTransform.position = new Vector2(defaultPositionX, rectTransform.position.y);
            rectTransform.sizeDelta = new Vector2(targetWidth, rectTransform.sizeDelta.y);
        }
    }

    private void Update()
    {
        // Retargets every frame, so the bar follows a button that moves or resizes.
        UpdatePositions();

        float? newPosition = Interpolation.Step(rectTransform.position.x, targetPositionX);
        if (newPosition.HasValue)
        {
            rectTransform.position = new Vector2(newPosition.Value, rectTransform.position.y);
        }

        float? newWidth = Interpolation.Step(rectTransform.sizeDelta.x, targetWidth);
        if (newWidth.HasValue)
        {
            rectTransform.sizeDelta = new Vector2(newWidth.Value, rectTransform.sizeDelta.y);
        }
    }

    private void UpdatePositions()
    {
        // When the highlighted button is gone or inactive, the last target is kept.
        if (highlightedTransform == null || !highlightedTransform.gameObject.activeInHierarchy)
        {
            return;
        }

        targetPositionX = highlightedTransform.position.x;
        targetWidth = highlightedTransform.sizeDelta.x;

        Text text = highlightedTransform.GetComponentInChildren<Text>();
        if (text != null)
        {
            TextLimitGradient limitGradient = highlightedTransform.GetComponentInChildren<TextLimitGradient>();
            // For a 100-wide labelled button, an enabled gradient keeps width 100 and moves the
            // target x left by 10. Without it, x stays and the width becomes 120.
            if (limitGradient != null && limitGradient.Enabled)
            {
                targetPositionX -= TextPadding;
            }
            else
            {
                targetWidth += 2 * TextPadding;
            }
        }
    }
}
