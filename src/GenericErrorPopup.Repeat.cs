using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a generic error message box with an OK button.
/// </summary>
public class GenericErrorPopup : AnimatedMenuPage<GenericErrorPopup>
{
    public Text Message;

    private Action onClose;

    /// <summary>
    /// Show the generic error box with the specified message.
    /// </summary>
    public static void Show(string message, Action onClose = null)
    {
        CreateInstance();
        Instance.ShowInstance(message);
        // The callback is stored after opening. It runs from Close().
        Instance.onClose = onClose;
    }

    private void ShowInstance(string message)
    {
        Open();
        Message.text = message;

        Debug.LogWarning("Showing GenericErrorPopup: " + message);
    }

    /// <summary>
    /// onClose runs before the base close, so it still sees the popup as open.
    /// </summary>
    protected override void Close()
    {
        if (onClose != null)
            onClose();

        base.Close();
    }
}
