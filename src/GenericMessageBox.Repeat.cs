using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a generic message box with an OK button.
/// </summary>
public class GenericMessageBox : AnimatedMenuPage<GenericMessageBox>
{
    public Text MessageText;
    public Text ButtonText;

    private Action callback;

    /// <summary>
    /// Show the generic message box with the specified text and button labels.
    /// </summary>
    /// <param name="buttonLabel">
    /// The label on the button. To match the design this label should be capitalized in the code.
    /// </param>
    public static void Show(string message, string buttonLabel, Action callback = null)
    {
        CreateInstance();
        Instance.ShowInstance(message, buttonLabel, callback);
    }

    private void ShowInstance(string message, string buttonLabel, Action callback)
    {
        this.MessageText.text = message;
        this.ButtonText.text = buttonLabel;
        this.callback = callback;

        Open();
    }

    protected override void Close()
    {
        // This guard keeps the callback from running twice when Close is called on a box that is
        // already hidden.
        if (!Visible.Value)
            return;

        base.Close();

        // Here the callback runs after the base close. GenericErrorPopup runs its callback before
        // closing.
        if (this.callback != null)
            this.callback();
    }
}
