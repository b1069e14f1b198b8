/*
 * Shows a popup page with a message: Show creates the page instance, then opens it and sets the
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortraitErrorPopup : AnimatedMenuPage<PortraitErrorPopup>
{
    public Text Message;

	public static void Show(string information)
	{
        MenuPage<PortraitErrorPopup>.CreateInstance();
        MenuPage<PortraitErrorPopup>.Instance.ShowInstance(information);
	}

    void ShowInstance(string information)
    {
        Open();
        Message.text = information;
    }
}
