/*
 * Provides the start button: a pointer press is passed to the level's OnPlayButtonPressed, and the
 * level sets State to update the look. Each state assignment first stops any running animation,
 * then recolors the background and slides the button image between UpPosition and DownPosition.
 * Reset keeps the button pressed down once the level is Complete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#pragma warning disable 649

public class EarPuzzleStart : EarPuzzleNode, IPointerDownHandler
{
    private const float TransitionSpeed = 8f;

    public RectTransform ButtonImage;
    public Image ButtonBackground;

    public Vector3 UpPosition;
    public Vector3 DownPosition;

    [Space(5f)]
    public Color IdleBackgroundColor;
    public Color PressedBackgroundColor;
    public Color DisabledBackgroundColor;

    public enum ButtonState
    {
        Idle,
        Disabled,
        Pressed,
    }

    [Space(5f)]
    private ButtonState state;

    public ButtonState State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
            // Stops a slide that is still running so two routines never move the image at once.
            StopAllCoroutines();

            switch (state)
            {
                case ButtonState.Idle:
                {
                    ButtonBackground.color = IdleBackgroundColor;
                    // Slides from the down position rather than the current one, so a button
                    // already up jumps down and then rises.
                    StartCoroutine(ButtonAnimationRoutine(DownPosition, UpPosition));
                    break;
                }

                case ButtonState.Disabled:
                {
                    // Disabled snaps straight to the up position with no animation.
                    ButtonImage.localPosition = UpPosition;
                    ButtonBackground.color = DisabledBackgroundColor;
                    break;
                }

                case ButtonState.Pressed:
                {
                    ButtonBackground.color = PressedBackgroundColor;
                    StartCoroutine(ButtonAnimationRoutine(UpPosition, DownPosition));
                    break;
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The press only reports to the level; State is not changed here.
        puzzleLevel.OnPlayButtonPressed();
    }

    public override void Reset()
    {
        base.Reset();

        if (puzzleLevel.GameFSM.ActiveState == EarPuzzleLevel.GameState.Complete)
        {
            State = ButtonState.Pressed;
        }
    }

    private IEnumerator ButtonAnimationRoutine(Vector3 from, Vector3 to)
    {
        var t = 0f;

        while (t < 1f)
        {
            // At speed 8 a slide takes about 0.125 s.
            t += Time.smoothDeltaTime * TransitionSpeed;
            t = Mathf.Clamp(t, 0f, 1f);
            var p = Vector3.Lerp(from, to, t);
            ButtonImage.localPosition = p;
            yield return null;
        }
    }
}
