/*
 * Shows a speech-bubble message with a fade-and-scale animation, waits for a tap, then animates it
 * away and calls the callback that came with the message. DisplayMessage and
 * TapToContinueButtonPressed share the stored callback, the CanvasGroup and the bubble tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;

public class ChaseVoiceNoteMessageMenu : MonoBehaviour
{
    private const float AnimationTime = 0.25f;
    
    public Text MessageLabel;
    public RectTransform SpeechBubbleRectTransform;
    public Button TapToContinueButton;
	
    private CanvasGroup canvasGroup;
    
    private System.Action onMessageDisplayed;

    /// <summary>
    /// Needs a CanvasGroup on the same object, and the menu starts invisible with the tap button
    /// hidden.
    /// </summary>
    void Awake()
    {
        canvasGroup = this.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        
        TapToContinueButton.gameObject.SetActive(false);
    }

    public void DisplayMessage (string newMessage, System.Action OnMessageDisplayed)
    {
        onMessageDisplayed = OnMessageDisplayed;
        MessageLabel.text = newMessage;

        TapToContinueButton.gameObject.SetActive(false);

        SpeechBubbleRectTransform.localScale = Vector3.zero;
        canvasGroup.alpha = 0;

        // The button appears only once the fade-in finishes, so a tap can't start the exit while
        // the message is still animating in.
        canvasGroup.DOFade(1, AnimationTime).OnComplete(delegate { TapToContinueButton.gameObject.SetActive(true); });
        SpeechBubbleRectTransform.DOScale(1, AnimationTime).SetEase(Ease.OutElastic);
    }

    public void TapToContinueButtonPressed ()
    {
        TapToContinueButton.gameObject.SetActive(false);

        SpeechBubbleRectTransform.localScale = Vector3.one;
        canvasGroup.alpha = 1;

        canvasGroup.DOFade(0, AnimationTime).OnComplete (delegate {
            // The callback is cleared before it runs, so a callback that calls DisplayMessage
            // keeps the new callback it installs.
            var callback = onMessageDisplayed;
            onMessageDisplayed = null;
            if(callback != null)
                callback();
        });
        SpeechBubbleRectTransform.DOScale(0, AnimationTime).SetEase(Ease.InCirc);
    }
}
