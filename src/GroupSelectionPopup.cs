/*
 * Shows a copy button that, when clicked, runs a callback handed in through InjectDependencies,
 * then punch-scales the button and destroys the popup once that tween completes. Awake colors the
 * button and registers its click trigger.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GroupSelectionPopup : MonoBehaviour
{
    [SerializeField] private Button copyButton;
    [SerializeField] private Color buttonNormalColor;

    private Action copyButtonCallback;

    private const float SelectionTweenTime = 0.2f;

    protected void Awake()
    {
        copyButton.GetComponent<Image>().color = buttonNormalColor;
        AddEventTriggers();
    }

    public void InjectDependencies(Action copyButtonCallback)
    {
        this.copyButtonCallback = copyButtonCallback;
    }

    public void HandleCopyButtonClick()
    {
        // The callback must be injected before the first click; a null delegate throws here and
        // skips both the animation and the close.
        copyButtonCallback.Invoke();
        AnimateCopyButtonClickAndClose();
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
    }

    private void AddEventTriggers()
    {
        copyButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick,
                                                 HandleCopyButtonClick);
    }

    private void AnimateCopyButtonClickAndClose()
    {
        copyButton.transform.DOPunchScale(new Vector3(SelectionTweenTime, SelectionTweenTime), SelectionTweenTime).
            OnComplete(ClosePopup);
    }
}
