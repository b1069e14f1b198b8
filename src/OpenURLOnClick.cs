/*
 * On click, plays the button sound and then opens mobileUrl on mobile platforms when it is set,
 * otherwise url.
 */
using UnityEngine;

public class OpenURLOnClick : MonoBehaviour
{
	public string url;
	public string mobileUrl;

	void OnClick()
	{
		SoundManager.PlaySound(SoundManager.Sounds.BUTTON_CLICK, 1.0f, false);
        OpenLink();
	}

    private void OpenLink()
    {
        if(!string.IsNullOrEmpty(mobileUrl) && PrivarenInfo.IsMobilePlatform())
        {
			Application.OpenURL(mobileUrl);
        }
        else
        {
			Application.OpenURL(url);
        }
    }

}
