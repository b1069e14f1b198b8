/*
 * Singleton popup that shows a message, logs it as a warning and runs an optional action when it
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GenericErrorPopup : AnimatedMenuPage<GenericErrorPopup>
{
    public Text Message;

    private Action onClose;

    public static void Show(string message, Action onClose = null)
    {
        CreateInstance();
        Instance.ShowInstance(message);
        // The action is stored after ShowInstance, which has already called Open, so it replaces
        // whatever action the previous showing left.
        Instance.onClose = onClose;
    }

    private void ShowInstance(string message)
    {
        Open();
        Message.text = message;
        Debug.LogWarning("Showing GenericErrorPopup: " + message);
    }

    protected override void Close()
    {
        // The action runs before the base close. There is no visibility check, so it runs on every
        // call to Close.
        if (onClose != null)
        {
            onClose();
        }

        base.Close();
    }
}
