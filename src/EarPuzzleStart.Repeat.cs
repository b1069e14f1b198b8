/*
 * Start button of the ear puzzle: a pointer press only forwards to
 * puzzleLevel.OnPlayButtonPressed, and the look is driven by the State setter. Each assignment
 * stops running routines, recolours the background and either slides ButtonImage between
 * UpPosition and DownPosition or, for Disabled, snaps it up. Reset holds the button pressed once
 * the level is Complete.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EarPuzzleStart : EarPuzzleNode, IPointerDownHandler
{
    #region Declarations

    public enum ButtonState
    {
        Idle = 0,
        Disabled,
        Pressed
    }

    #endregion

    #region Variables

    /// <summary>
    /// t rises by smoothDeltaTime times this, so a slide lasts about an eighth of a second.
    /// </summary>
    private const float TransitionSpeed = 8.0f;

    public RectTransform ButtonImage;
    public Image ButtonBackground;

    public Vector3 UpPosition;
    public Vector3 DownPosition;
    
    [Space(5)]
    public Color IdleBackgroundColor;
	public Color PressedBackgroundColor;
    public Color DisabledBackgroundColor;

    [Space(5)]
    private ButtonState state;
    #endregion

    #region Properties
    /// <summary>
    /// Assigning any value, even the current one, restarts its slide from the far end rather than
    /// from where the image is now.
    /// </summary>
    public ButtonState State
    {
        get
        {
            return this.state;
        }
        set
        {
            this.state = value;
			// Stops a slide still in progress, so only one routine moves ButtonImage at a time.
			StopAllCoroutines();
            switch (this.state)
            {
                case ButtonState.Idle:
                    ButtonBackground.color = IdleBackgroundColor;
                    StartCoroutine(ButtonAnimationRoutine(DownPosition, UpPosition));
                    break;

                case ButtonState.Disabled:
                    ButtonImage.localPosition = UpPosition;
                    ButtonBackground.color = DisabledBackgroundColor;
                    break;

                case ButtonState.Pressed:
                    ButtonBackground.color = PressedBackgroundColor;
                    StartCoroutine(ButtonAnimationRoutine(UpPosition, DownPosition));
                    break;
            }
        }
    }
    #endregion

    #region Pointer Events
	public void OnPointerDown(PointerEventData eventData)
    {
		puzzleLevel.OnPlayButtonPressed();
	}
    #endregion

    #region Helpers

    public override void Reset()
    {
        base.Reset();

        // After base.Reset, a completed level shows the button held down.
        if (puzzleLevel.GameFSM.ActiveState == EarPuzzleLevel.AppState.Complete)
        {
            State = ButtonState.Pressed;
        }
    }
    #endregion

    #region Coroutines

    IEnumerator ButtonAnimationRoutine(Vector3 startPosition, Vector3 endPosition)
    {
        var t = 0f;
        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime * TransitionSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            var position = Vector3.Lerp(startPosition, endPosition, t);
            ButtonImage.localPosition = position;
            yield return null;
        }
    }
    #endregion
}
