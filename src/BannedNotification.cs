/*
 * Menu page whose one action opens a help article in the browser.
 */
using UnityEngine;


public class BannedNotification : SimpleMenuPage<BannedNotification>
{
	const string HelpUrl = "https://support.example/hc/en-us/articles/203492141";

	public void ShowHelp()
	{
		Application.OpenURL(HelpUrl);
	}
}
