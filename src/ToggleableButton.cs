/*
 * Wraps a Button so it can show an on or off look and forward clicks to one replaceable callback;
 * SetButtonActivated only changes the look and never fires the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ToggleableButton : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Text text;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private Sprite activeBgSprite;

    [SerializeField]
    private Sprite inActiveBgSprite;

    public bool IsActivated { get; private set; }

    private Action clickCallback;

    public void SetButtonActivated(bool isActive)
    {
        IsActivated = isActive;
        // Active uses grey text on the active sprite; inactive uses green text on the inactive
        // sprite.
        if (IsActivated)
        {
            text.color = Colors.Grey1;
            backgroundImage.sprite = activeBgSprite;
        }
        else
        {
            text.color = Colors.Green;
            backgroundImage.sprite = inActiveBgSprite;
        }
    }

    public void SetClickCallback(Action cb)
    {
        clickCallback = cb;
        // Removing before adding keeps OnClick registered once, however often a new callback is
        // set.
        button.onClick.RemoveListener(OnClick);
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        if (clickCallback != null)
            clickCallback.Invoke();
    }

    private void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
    }
}
