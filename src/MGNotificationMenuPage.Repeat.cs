/*
 * Shows a transient notification page with optional top and bottom text, then hides it again three
 * seconds later using a coroutine. Show creates the instance and opens it. Hide does nothing when
 * no instance exists. Close stops all running coroutines, so a pending hide timer cannot fire
 * after the page is already closed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MGNotificationMenuPage : AnimatedMenuPage<MGNotificationMenuPage>
{
    public GameObject TopTextFieldGameObject;
    public Text       TopTextField;

    public static void Show(string topText = null, string bottomText = null)
    {
        CreateInstance().Open(topText, bottomText);
    }

    public static void Hide()
    {
        if (Instance == null)
            return;

        Instance.Close();
    }

    protected override void Close()
    {
        StopAllCoroutines();
        base.Close();
    }

    void Open(string topText, string bottomText)
    {
        base.Open();

        // Empty top text hides the text object instead of showing a blank field.
        if (!string.IsNullOrEmpty(topText))
        {
            TopTextField.text = topText;
            TopTextFieldGameObject.SetActive(true);
        }
        else
        {
            TopTextFieldGameObject.SetActive(false);
        }
        
        if (!string.IsNullOrEmpty(bottomText))
        {
            // With bottom text, the field holds both texts joined by a newline.
            TopTextField.text = topText + "\n"+ bottomText; //old but left it, should only be one now.
        }

        StartCoroutine(HideNotifiction());
    }

    IEnumerator HideNotifiction()
    {
        yield return new WaitForSeconds(3);
        // Calls the static Hide, which closes whatever Instance is current.
        Hide();
    }
}
