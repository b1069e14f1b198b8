/*
 * Shows a toast that fades and slides in, waits, then fades and slides out. Show fills colour,
 * text and icon from a NotificationData, animates from the rest position plus showAnimationOffset,
 * then starts a coroutine that calls Hide after StayTime. Hide animates toward the rest position
 * plus hideAnimationOffset and deactivates the object. activeSequence and hideCoroutine let a new
 * Show interrupt the previous one.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameplayRecordingFinishNotification : MonoBehaviour
{
    [Header("Components")]
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private Image notificationBackgroundImage;
    [SerializeField]
    private Text notificationLabel;
    [SerializeField]
    private Image notificationIcon;
    
    [Header("Configuration")]
    [SerializeField]
    private Vector2 showAnimationOffset;
    [SerializeField]
    private Vector2 hideAnimationOffset;
    [SerializeField]
    private Sprite[] icons;

    
    private Vector2 stayingAnchorPos;
    private Sequence activeSequence;
    private Coroutine hideCoroutine;
    
    private void Awake()
    {
        // The anchored position at Awake is the resting spot that both offsets are relative to.
        stayingAnchorPos = rectTransform.anchoredPosition;
    }

    public void Show(NotificationData data)
    {
        // Stops an earlier notification's timer so it cannot hide this one.
        if (hideCoroutine != null)
            StopCoroutine(hideCoroutine);
        
        // Negative times are clamped to zero on the caller's object itself.
        if (data.AnimationTime < 0)
            data.AnimationTime = 0;
        
        if (data.StayTime < 0)
            data.StayTime = 0;
        
        // Killing without completing skips the old sequence's OnComplete, so it cannot start a
        // hide or deactivate the object.
        if (activeSequence != null)
        {
            activeSequence.Kill();
            activeSequence = null;
        }

        // Activation comes first because StartCoroutine needs an active object and Awake runs on
        // first activation, before stayingAnchorPos is read.
        gameObject.SetActive(true);
            
        notificationBackgroundImage.color = data.Color;
        notificationLabel.text = data.Text;
        // The enum value is the array index: Success uses icons[0] and Error uses icons[1].
        notificationIcon.sprite = icons[(int) data.Icon];
        
        canvasGroup.alpha = 0;
        rectTransform.anchoredPosition = stayingAnchorPos + showAnimationOffset;
        
        if (data.AnimationTime > 0)
        {
            
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0, canvasGroup.DOFade(1, data.AnimationTime));
            sequence.Insert(0, rectTransform.DOAnchorPos(stayingAnchorPos, data.AnimationTime));
            // The stay timer starts after the show animation, so with the defaults the toast lasts
            // 0.5 + 1 + 0.5 = 2 s.
            sequence.OnComplete(() => { hideCoroutine = StartCoroutine(WaitToHide(data)); });
            sequence.Play();
            
            activeSequence = sequence;
        }
        else
        {
            canvasGroup.alpha = 1; 
            rectTransform.anchoredPosition = stayingAnchorPos;
            hideCoroutine = StartCoroutine(WaitToHide(data));
        }
    }

    private IEnumerator WaitToHide(NotificationData data)
    {
        yield return new WaitForSeconds(data.StayTime);
        
        Hide(data);
    }

    public void Hide(NotificationData data)
    {
        hideCoroutine = null;
        
        if (activeSequence != null)
        {
            activeSequence.Kill();
            activeSequence = null;
        }

        // A Hide that comes mid-show snaps to the fully shown pose before fading out.
        canvasGroup.alpha = 1;
        rectTransform.anchoredPosition = stayingAnchorPos;

        if (data.AnimationTime > 0)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0, canvasGroup.DOFade(0, data.AnimationTime));
            sequence.Insert(0, rectTransform.DOAnchorPos(stayingAnchorPos + hideAnimationOffset, data.AnimationTime));
            sequence.OnComplete(() => { gameObject.SetActive(false); });
            sequence.Play();
            
            activeSequence = sequence;
        }
        else
        {
            canvasGroup.alpha = 0;
            rectTransform.anchoredPosition = stayingAnchorPos + hideAnimationOffset;
            gameObject.SetActive(false);
        }
    }

    public class NotificationData
    {
        public enum Icons
        {
            Success,
            Error
        }

        public Icons Icon;
        public string Text = string.Empty;
        /// <summary>
        /// Defaults give a green success-style toast unless the caller sets them.
        /// </summary>
        public Color Color = Theme.Green;
        public float AnimationTime = 0.5f;
        public float StayTime = 1;
    }
}
