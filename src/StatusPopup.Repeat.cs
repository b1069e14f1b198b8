/*
 * Shows a brief status popup with an icon and text, which closes itself after 0.8 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatusPopup : AnimatedMenuPage<StatusPopup>
{
    public Text Text;
    public Image Image;

    private const float ShowForSeconds = 0.8f;

    public static void Show(Sprite image, string text)
    {
        CreateInstance(null);
        Instance.ShowInstance(image, text);
    }

    private void ShowInstance(Sprite image, string text)
    {
        Image.sprite = image;
        Text.text = text;

        // Cancels a pending close from an earlier Show, so a repeated popup gets its full 0.8
        // seconds.
        StopAllCoroutines();
        Open();
        StartCoroutine(CloseAfterSeconds(ShowForSeconds));
    }

    private IEnumerator CloseAfterSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Close();
    }
}
