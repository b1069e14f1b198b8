/*
 * A menu page whose `ShowHelp` opens a fixed help address through `UrlUtils`.
 */
using UnityEngine;

public class BannedNotification : SimpleMenuPage<BannedNotification> {

    const string HelpUrl = "https://support.example/hc/en-us/articles/203492141";

	public void ShowHelp() {
        UrlUtils.OpenUrl(HelpUrl);
	}
}
