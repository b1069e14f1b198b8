/*
 * Shows a short-lived notification banner that slides and fades into view near the top of the
 * screen, optionally with an icon and an action button, and then hides itself again. Callers build
 * a PopupInfoParameters and pass it to ShowPopup, which applies the timing, text, colour, button
 * and icon before starting one DOTween sequence. HidePopup and the button click run the reverse
 * sequence. Only one sequence is tracked in activeSequence, so a new show or hide kills the
 * running one first. OnEnable resets the banner to its off-screen height each time the object is
 * activated.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PopupInfo : MonoBehaviour
{
    public enum PopupIcon
    {
        None,
        Checkmark,
        Error
    }

    /// <summary>
    /// Settings for one ShowPopup call. A TimeVisible of 0 keeps the popup up until HidePopup is
    /// called, and the button appears only when both ButtonLabel and ButtonAction are set.
    /// </summary>
    public class PopupInfoParameters
    {
        public string PopupLabel = String.Empty;
        public Color32 PopupColor = Colors.Green;
        
        public float AnimationTime = 0.5f;
        public float TimeVisible = 5f;

        public string ButtonLabel = null;

        public PopupIcon Icon = PopupIcon.None;
        
        public Action ButtonAction = null;
    }

    [SerializeField] [Header("Components")]
    private CanvasGroup canvasGroup;

    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;
    [SerializeField] private GameObject popupButton;
    [SerializeField] private Image popupImage;
    [SerializeField] private Text popupLabel;
    [SerializeField] private Text popupButtonLabel;
    [SerializeField] private Image notificationIcon;
    [SerializeField] private Sprite[] icons;

    private Action buttonAction;

    [Header("Configuration")]
    private const float NormalDisplayPosition = 0.919f; //Percentage

    private const float HiddenPosition = 1.2f; //Percentage

    private const int PaddingButtonOn = 40;
    private const int PaddingButtonOff = 15;

    private Sequence activeSequence;
    private MainGameplayController mainGameplayController;

    private float animationTime = 0.5f;
    private float timeVisible = 5f;

    [Inject]
    public void InjectDependencies(MainGameplayController mainGameplayController)
    {
        this.mainGameplayController = mainGameplayController;
    }

    public void ShowPopup(PopupInfoParameters popupInfo)
    {
        // Killing the previous sequence stops its pending auto-hide from closing this new popup.
        if (activeSequence != null)
        {
            activeSequence.Kill();
            activeSequence = null;
        }

        SetAnimationData(popupInfo);

        SetLabel(popupInfo.PopupLabel);
        SetColor(popupInfo.PopupColor);
        SetButton(popupInfo.ButtonLabel, popupInfo.ButtonAction);
        SetIcon(popupInfo.Icon);

        // Activating an inactive object runs OnEnable first, so the slide starts from the hidden
        // position.
        gameObject.SetActive(true);

        var sequence = DOTween.Sequence();

        sequence.Insert(0f, canvasGroup.DOFade(1, animationTime));
        sequence.Insert(0f, transform.DOMoveY(ConvertToScreenPos(NormalDisplayPosition), animationTime));
        // With zero visible time no interval or completion callback is added, so the popup stays
        // shown.
        if (timeVisible > 0f)
        {
            sequence.AppendInterval(timeVisible);
            sequence.OnComplete(() => HidePopup(false));
        }
        sequence.Play();
        
        activeSequence = sequence;
    }

    public void HidePopup(bool skipAnimation)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (skipAnimation)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Killing the show sequence here keeps its auto-hide callback from starting a second
            // hide.
            activeSequence?.Kill();
            var sequence = DOTween.Sequence();

            sequence.Insert(0f, canvasGroup.DOFade(0, animationTime));
            sequence.Insert(0f, transform.DOMoveY(ConvertToScreenPos(HiddenPosition), animationTime));
            sequence.OnComplete(() => gameObject.SetActive(false));
            sequence.Play();
            
            activeSequence = sequence;
        }
    }

    public void OnButtonClicked()
    {
        HidePopup(false);

        // Gameplay is paused, when it is playing, before the caller's action runs.
        if (mainGameplayController.IsPlaying())
        {
            mainGameplayController.TogglePause();
        }

        if (buttonAction != null)
        {
            buttonAction();
        }
    }
    
    private void OnEnable()
    {
        SetInitialPosition();
    }
    
    private void SetInitialPosition()
    {
        var pos = transform.position;
        pos.y = ConvertToScreenPos(HiddenPosition);
        transform.position = pos;
    }
    
    private float ConvertToScreenPos(float screenPercent)
    {
        var screenPixels = Screen.height;
        var convertedValue = screenPercent * screenPixels;
        return convertedValue;
    }

    private void SetLabel(string text)
    {
        popupLabel.text = text;
    }
    
    private void SetAnimationData(PopupInfoParameters popupInfo)
    {
        // Negative durations are clamped to zero and written back into the caller's parameters
        // object.
        if (popupInfo.AnimationTime < 0f)
        {
            popupInfo.AnimationTime = 0f;
        }

        if (popupInfo.TimeVisible < 0f)
        {
            popupInfo.TimeVisible = 0f;
        }

        animationTime = popupInfo.AnimationTime;
        timeVisible = popupInfo.TimeVisible;
    }

    private void SetColor(Color32 color)
    {
        popupImage.color = color;
        popupButtonLabel.color = color;
    }

    private void SetButton(string label, Action action)
    {
        if (label != null && action != null)
        {
            popupButton.SetActive(true);
            popupButtonLabel.text = label;
            horizontalLayoutGroup.padding.right = PaddingButtonOff;

            buttonAction = action;
        }
        else
        {
            popupButton.SetActive(false);
            horizontalLayoutGroup.padding.right = PaddingButtonOn;
        }
    }

    private void SetIcon(PopupIcon popupIcon)
    {
        if (popupIcon == PopupIcon.None)
        {
            notificationIcon.sprite = null;
            notificationIcon.gameObject.SetActive(false);
        }
        else
        {
            // Icons are indexed by enum value minus one, so the array must hold the Checkmark
            // sprite first and the Error sprite second.
            notificationIcon.sprite = icons[(int) popupIcon - 1];
            notificationIcon.gameObject.SetActive(true);
        }
    }
}
