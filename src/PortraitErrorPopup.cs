/*
 * Shows a message popup: Show creates the shared instance, opens it, then sets the message text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortraitErrorPopup : AnimatedMenuPage<PortraitErrorPopup>
{
    public Text Message;

    public static void Show(string message)
    {
        CreateInstance();

        Instance.ShowInstance(message);
    }

    private void ShowInstance(string message)
    {
        Open();

        Message.text = message;
    }
}
