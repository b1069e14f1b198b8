/*
 * Scene references for an animated web-view page: enabled and disabled back and forward buttons
 * plus an embedded Browser.
 */
using UnityEngine.UI;
using UnityEngine;

using ZenFulcrum.EmbeddedBrowser;

public class StandaloneWebViewMenuPage : AnimatedMenuPage<StandaloneWebViewMenuPage>
{
	public GameObject BackDisabledButton;
	public Button BackEnabledButton;
	public GameObject ForwardDisabledButton;
	public Button ForwardEnabledButton;

	public Browser Browser;
}
