/*
 * Shows a short popup with an icon and text that closes itself 0.8 seconds after it opens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatusPopup : AnimatedMenuPage<StatusPopup>
{
	private const float ShowForSeconds = 0.8f;

	public Text Text;
    public Image Image;

    public static void Show(Sprite image, string text)
    {
        StatusPopup.CreateInstance();
        StatusPopup.Instance.ShowInstance(image, text);
    }

	private void ShowInstance(Sprite image, string text)
	{
        Image.sprite = image;
		Text.text = text;

		// Stopping the old timer lets a new message get its full 0.8 seconds instead of being
		// closed early.
		this.StopAllCoroutines();
		this.Open();
		this.StartCoroutine(this.CloseAfterSeconds(ShowForSeconds));
	}

	IEnumerator CloseAfterSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		this.Close();
	}
}
