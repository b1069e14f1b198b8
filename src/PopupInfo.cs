/*
 * Slides an information bar in from above the screen and back out, with a label, a colour and an
 * optional button. Positions are fractions of the screen height converted to pixels, and enabling
 * puts the bar at the hidden height above the top. ShowPopup activates the bar and runs a
 * coroutine that moves it down to the display height. HidePopup either deactivates the bar at once
 * or runs an upward coroutine that deactivates it on arrival. The injected notation manager is
 * read to choose the display height.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Script used in top bar to show information of what you are supposed to do
public class PopupInfo : MonoBehaviour
{
    private const float NormalDisplayPosition = 0.919f;
    /// <summary>
    /// Same value as NormalDisplayPosition, so the choice in ShowPopup gives the same height either
    /// way.
    /// </summary>
    private const float HighDisplayPosition = 0.919f;
    private const float HiddenPosition = 1.2f;
    private const float SlideSpeed = 500f;

    private const int PaddingButtonOn = 40;
    private const int PaddingButtonOff = 15;

    public GameObject PopupButton;
    public Image PopupImage;
    public HorizontalLayoutGroup HorizontalLayoutGroup;
    public Text popupLabel;
    public Text popupButtonLabel;

    private NotationManager notationState;

    [Zenject.Inject]
    public void Initialize(NotationManager state)
    {
        notationState = state;
    }
    public bool ShowingPopup { get; private set; }

    private void OnEnable()
    {
        SetInitialPosition();
    }

    private float ConvertToScreenPos(float normalizedPosition)
    {
        // Uses the screen height in pixels: 0.919 on a 1080-pixel screen gives about 992.5.
        var canvasHeight = Screen.height;
        var screenPos = normalizedPosition * canvasHeight;
        return screenPos;
    }

    public void ShowPopup()
    {
        gameObject.SetActive(true);
        ShowingPopup = true;

        var isMultiNoteStaff = SheetMusicStaffRenderer.Instance != null && SheetMusicStaffRenderer.Instance.ActiveStaffCount > 1;
        var showingTabAndSheet = NotationManager.GuitarLikeInstrument && notationState.CurrentGuitarNotation == NotationManager.GuitarNotation.TabAndSheet;
        var displayPosition = isMultiNoteStaff || showingTabAndSheet ? HighDisplayPosition : NormalDisplayPosition;

        // Stops a running slide-up, so it cannot deactivate the bar after it has been shown again.
        StopAllCoroutines();
        StartCoroutine(SlideDown(ConvertToScreenPos(displayPosition)));
    }

    private void SetInitialPosition()
    {
        var currentPos = transform.position;
        currentPos.y = ConvertToScreenPos(HiddenPosition);
        transform.position = currentPos;
    }

    public void HidePopup(bool instant)
    {
        ShowingPopup = false;
        // An inactive bar has nothing to animate; ShowingPopup has already been cleared before
        // this check.
        if (gameObject.activeSelf == false)
        {
            return;
        }

        if (instant == true)
        {
            gameObject.SetActive(false);
        }
        else
        {
            StartCoroutine(SlideUp(ConvertToScreenPos(HiddenPosition)));
        }
    }

    public void SetLabel(string label)
    {
        popupLabel.text = label;
    }

    public void SetColor(Color32 color)
    {
        PopupImage.color = color;
        popupButtonLabel.color = color;
    }

    public void SetButton(string buttonLabel)
    {
        if (buttonLabel != null)
        {
            PopupButton.SetActive(true);
            popupButtonLabel.text = buttonLabel;
            // A visible button takes the right-hand space, so the right padding drops to 15;
            // without the button it is 40.
            HorizontalLayoutGroup.padding.right = PaddingButtonOff;
        }
        else
        {
            PopupButton.SetActive(false);
            HorizontalLayoutGroup.padding.right = PaddingButtonOn;
        }
    }

    private IEnumerator SlideDown(float targetY)
    {
        var currentPosition = transform.position;
        while (currentPosition.y > targetY)
        {
            currentPosition = transform.position;
            // Steps by fixedDeltaTime times 500 on each frame, not by the real frame time, and the
            // lines after the loop snap to the target once it has been passed.
            currentPosition.y -= Time.fixedDeltaTime * SlideSpeed;
            transform.position = currentPosition;
            yield return null;
        }
        currentPosition.y = targetY;
        transform.position = currentPosition;
    }

    private IEnumerator SlideUp(float targetY)
    {
        var currentPosition = transform.position;
        while (currentPosition.y < targetY)
        {
            currentPosition = transform.position;
            // The step is (fixedDeltaTime * 500) raised to 1.5: with a fixedDeltaTime of 0.02 that
            // is 10^1.5, about 31.6 pixels per frame.
            currentPosition.y += Mathf.Pow(Time.fixedDeltaTime * SlideSpeed, 1.5f);
            transform.position = currentPosition;
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
