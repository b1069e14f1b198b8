/*
 * Singleton message box with one button label that runs an optional callback when it closes.
 */
using UnityEngine.UI;
using System;

public class GenericMessageBox : AnimatedMenuPage<GenericMessageBox>
{
    public Text MessageText;
    public Text ButtonText;

    private Action callback;

    public static void Show(string message, string buttonText, Action callback = null)
    {
        CreateInstance();
        Instance.ShowInstance(message, buttonText, callback);
    }

    private void ShowInstance(string message, string buttonText, Action callback)
    {
        MessageText.text = message;
        ButtonText.text = buttonText;
		this.callback = callback;
        Open();
    }

    protected override void Close()
    {
        // The guard means a Close on a box that is already hidden does nothing. The callback is
        // not cleared, so it runs once for each close of a visible box.
        if (!Visible.Value)
            return;

        base.Close();

        if (callback != null)
        {
            callback();
        }
    }
}
