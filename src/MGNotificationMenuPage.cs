/*
 * Shows a singleton notification page with optional text that closes itself three seconds after it
 * opens. A coroutine started on open calls Hide, and Close stops it, so closing early leaves no
 * pending hide.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MGNotificationMenuPage : AnimatedMenuPage<MGNotificationMenuPage>
{
    public GameObject TopTextFieldGameObject;

    public Text TopTextField;
    /*
	 * Static methods where you can open and close this Menu Page, easy access to single instance all over the codebase.
	 */
    public static void Show(string message = null, string notificationMessage = null)
    {
        CreateInstance();
        Instance.Open(message, notificationMessage);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        StopAllCoroutines();
        base.Close();
    }

    private void Open(string message, string notificationMessage)
    {
        base.Open();

        if (!string.IsNullOrEmpty(message))
        {
            TopTextField.text = message;
            TopTextFieldGameObject.SetActive(true);
        }
        else
        {
            TopTextFieldGameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(notificationMessage))
        {
            // The notification goes on a new line below the message. With no message the field
            // stays hidden, since its visibility depends on the message alone.
            TopTextField.text = message + "\n" + notificationMessage;
        }

        StartCoroutine(HideNotifiction());
    }

    private IEnumerator HideNotifiction()
    {
        yield return new WaitForSeconds(3);
        Hide();
    }
}
